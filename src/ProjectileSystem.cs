/*
 * Keeps two kinds of shots in flight and advances them once per Tick. Hero shots home on a live
 * target, move, knock down tracked flasks, and land hits through the run's weapons until they stop
 * or use up their range. Enemy shots fly straight and hurt the hero on contact; they are removed
 * once spent, expired or outside the ring. Flasks are enemy shots registered through TrackFlask,
 * so hero shots can collide with them. ClearEnemy drops all enemy shots and flasks at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The hero's shots and the enemies' shots in flight.
    public class ProjectileSystem
    {
        /// <summary>
        /// Seconds an enemy shot lives, even when it never leaves the ring.
        /// </summary>
        private const float EnemyShotLife = 6f;

        private readonly RunController m_Run;
        private readonly List<HeroProjectile> m_Hero = new List<HeroProjectile>();
        private readonly List<EnemyShot> m_Enemy = new List<EnemyShot>();
        /// <summary>
        /// This list never releases flask sprites; it only reads their position and radius and
        /// clears their alive flag.
        /// </summary>
        private readonly List<EnemyShot> m_Flasks = new List<EnemyShot>();

        public int EnemyCount => m_Enemy.Count;

        public ProjectileSystem(RunController run)
        {
            m_Run = run;
        }

        public HeroProjectile SpawnHero(WeaponInstance w, AttackInfo atk, Vector2 origin, Vector2 dir, float speed, float range,
                                        Enemy target, Sprite sprite, Vector2 size, bool face)
        {
            // The hit radius is half the larger side, so a size of (0.4, 1) gives 0.5. A zero
            // direction falls back to +x.
            var p = new HeroProjectile
            {
                w = w, atk = atk, pos = origin, dir = dir.sqrMagnitude > 0f ? dir.normalized : new Vector2(1f, 0f),
                speed = speed, range = range, target = target, face = face,
                radius = Mathf.Max(size.x, size.y) * 0.5f,
                view = m_Run.Pool.Get(sprite, Props.Tint(sprite, Palette.HeroAttack), 14)
            };
            p.view.Position = origin;
            p.view.SetScale(size.x, size.y);
            // Shapes point along +x.
            p.angle = Geo.Angle(p.dir);
            p.view.SetAngle(p.angle);
            m_Hero.Add(p);
            return p;
        }

        // An enemy's shot that flies straight until it hits the hero, leaves the ring or runs out.
        public EnemyShot SpawnEnemy(Vector2 at, Vector2 velocity, float radius)
        {
            var s = new EnemyShot { alive = true, pos = at, vel = velocity, radius = radius, life = EnemyShotLife };
            s.sprite = m_Run.Pool.Get(Props.Bullet, Props.Tint(Props.Bullet, Palette.Danger), 15);
            s.sprite.Position = at;
            s.sprite.SetScale(radius * 2f);
            m_Enemy.Add(s);
            return s;
        }

        public void TrackFlask(EnemyShot shot) => m_Flasks.Add(shot);

        public void Tick(float dt)
        {
            // Dead flasks are pruned before hero shots test against them.
            m_Flasks.RemoveAll(f => !f.alive);
            // The loop runs backwards so RemoveAt does not skip the next shot.
            for (int i = m_Hero.Count - 1; i >= 0; i--)
            {
                if (!TickHero(m_Hero[i], dt))
                {
                    m_Run.Pool.Release(m_Hero[i].view);
                    m_Hero.RemoveAt(i);
                }
            }

            Player hero = m_Run.Player;
            for (int i = m_Enemy.Count - 1; i >= 0; i--)
            {
                EnemyShot s = m_Enemy[i];
                s.pos += s.vel * dt;
                s.life -= dt;
                s.sprite.Position = s.pos;
                // With shot radius 0.2 and hero radius 0.4, the shot hits when the centres are
                // closer than 0.6.
                float reach = s.radius + hero.Radius;
                // A hit is spent even if the hero shrugs it off; a dash passes through untouched.
                if (s.alive && !hero.Dashing && (hero.pos - s.pos).sqrMagnitude < reach * reach)
                {
                    hero.Hurt("shot");
                    s.alive = false;
                }
                if (s.life <= 0f || !m_Run.Vortex.Inside(s.pos, -s.radius)) s.alive = false;
                // Shots that hit, expired or left the ring return their sprite to the pool in the
                // same frame.
                if (s.alive) continue;
                m_Run.Pool.Release(s.sprite);
                m_Enemy.RemoveAt(i);
            }
        }

        // Moves one hero shot and lands its hits; false once it is spent.
        private bool TickHero(HeroProjectile p, float dt)
        {
            // A homing shot re-aims each frame while its target lives. Once the target dies, it
            // keeps its last direction. Very small offsets are skipped rather than normalised.
            if (p.target != null && p.target.alive)
            {
                Vector2 to = p.target.pos - p.pos;
                if (to.sqrMagnitude > 0.0001f) p.dir = to.normalized;
            }
            float step = p.speed * dt;
            p.pos += p.dir * step;
            p.travelled += step;
            // A facing shot points along its travel; otherwise its angle advances by spin each
            // second.
            p.angle = p.face ? Geo.Angle(p.dir) : p.angle + p.spin * dt;
            p.view.Position = p.pos;
            p.view.SetAngle(p.angle);

            // A shot stops at the first flask it breaks unless its own pierce flag is set; the
            // attack's piercing does not count here.
            foreach (EnemyShot f in m_Flasks)
            {
                float r = p.radius + f.radius;
                if (!f.alive || (f.pos - p.pos).sqrMagnitude >= r * r) continue;
                f.alive = false;
                if (!p.pierce) return false;
            }

            bool pierce = p.pierce || p.atk.piercing;
            // The loop walks a copy of the query result, so changes made by a hit do not disturb
            // the enumeration.
            foreach (Enemy e in new List<Enemy>(m_Run.Enemies.Query(p.pos, p.radius)))
            {
                // Enemies in the dark behind the ring are out of reach: the shot passes over them.
                if (!e.alive || !m_Run.Enemies.Visible(e) || !p.hit.Add(e)) continue;
                // The hit's origin is one unit behind the shot along its normalised direction.
                Vector2 from = p.pos - p.dir;
                if (p.fixedDamage > 0f) m_Run.Weapons.SecondaryHit(p.w, e, p.atk, p.fixedDamage, from);
                else m_Run.Weapons.Hit(p.w, e, p.atk, from, 1f);
                if (!pierce) return false;
            }
            // At speed 10 and range 5, the shot is spent after half a second.
            return p.travelled < p.range;
        }

        public void ClearEnemy()
        {
            // Flask sprites are not released here, only their alive flag is cleared.
            foreach (EnemyShot s in m_Enemy) { s.alive = false; m_Run.Pool.Release(s.sprite); }
            m_Enemy.Clear();
            foreach (EnemyShot f in m_Flasks) f.alive = false;
            m_Flasks.Clear();
        }
    }

    // A hero's shot in flight.
    public class HeroProjectile
    {
        public SpriteObj view;
        public float spin;
        public bool pierce;
        public float fixedDamage;
        internal WeaponInstance w;
        internal AttackInfo atk;
        internal Enemy target;
        internal Vector2 pos, dir;
        internal float speed, range, travelled, radius, angle;
        internal bool face;
        /// <summary>
        /// Enemies this shot has already struck.
        /// </summary>
        internal readonly HashSet<Enemy> hit = new HashSet<Enemy>();
    }

    // An enemy's shot in flight; the projectile system can stop it by clearing alive.
    public class EnemyShot
    {
        /// <summary>
        /// Cleared on a hit, on expiry, on leaving the ring, or when the shot is destroyed as a
        /// flask.
        /// </summary>
        public bool alive;
        public Vector2 pos;
        public float radius;
        internal Vector2 vel;
        internal float life;
        internal SpriteObj sprite;
    }
}
