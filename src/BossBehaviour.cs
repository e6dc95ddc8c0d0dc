using UnityEngine;

namespace Teeth
{
    // Shared moves of the bosses: shot patterns, summons, turning and staying inside the ring.
    public abstract class BossBehaviour : EnemyBehaviour
    {
        private const float ShotRadius = 0.2f;

        // Below the config's fraction of health the boss calls in minions.
        protected static bool InSummonPhase(Enemy e) => e.hp < e.maxHp * e.cfg.summonBelowHpFraction;

        // Eases the facing toward dir; turnSpeed is the rate of the easing per second.
        protected static void Face(Enemy e, Vector2 dir, float dt, float turnSpeed)
        {
            if (dir.sqrMagnitude < 0.0001f) { return; }
            float a = Geo.Angle(e.facing);
            e.facing = Geo.Dir(a + Mathf.DeltaAngle(a, Geo.Angle(dir)) * (1f - Mathf.Exp(-turnSpeed * dt)));
        }

        // count shots spread evenly over spreadDegrees around dir.
        public static void Fan(RunController run, Vector2 at, Vector2 dir, int count, float spreadDegrees, float speed)
        {
            float step = count > 1 ? spreadDegrees / (count - 1) : 0f;
            float first = Geo.Angle(dir) - step * (count - 1) * 0.5f;
            for (int i = 0; i < count; i++) { Shoot(run, at, first + step * i, speed); }
            Sfx.Play("shoot", 0.6f, 0.8f, 0.02f);
        }

        // count shots evenly around the full circle, the first at offsetDegrees.
        protected static void Ring(RunController run, Vector2 at, int count, float speed, float offsetDegrees)
        {
            for (int i = 0; i < count; i++) { Shoot(run, at, offsetDegrees + 360f * i / count, speed); }
            Sfx.Play("shoot", 0.6f, 0.7f, 0.02f);
        }

        private static void Shoot(RunController run, Vector2 at, float angle, float speed)
        {
            run.Projectiles.SpawnEnemy(at, Geo.Dir(angle) * speed * run.Vows.ProjectileSpeed, ShotRadius);
        }

        // Minions from the summon pool, telegraphed on spots around the boss inside the ring.
        protected static void Summon(RunController run, Enemy e, int count, float radius)
        {
            EnemyConfig[] pool = e.cfg.summonPool;
            if (pool == null || pool.Length == 0) { return; }
            int serial = e.serial;
            float start = Random.Range(0f, 360f);
            for (int i = 0; i < count; i++)
            {
                EnemyConfig cfg = pool[Random.Range(0, pool.Length)];
                if (cfg == null) { continue; }
                Vector2 at = e.pos + Geo.Dir(start + 360f * i / count) * radius;
                at = run.Arena.ClampInside(run.Vortex.PullInside(at, cfg.radius + 0.3f), cfg.radius);
                run.Fx.TelegraphCircle(at, cfg.radius * 1.5f, e.cfg.summonTelegraph);
                run.Schedule.After(e.cfg.summonTelegraph, () =>
                {
                    // A dead boss or an ended run calls no one.
                    if (!e.alive || e.serial != serial || run.Ended) { return; }
                    run.Enemies.Spawn(cfg, at, run.CurrentHpMultiplier);
                    run.Fx.Burst(at, cfg.color, 8, 4f, 0.15f, 0.4f, 10);
                });
            }
            Sfx.Play("telegraph", 0.6f, 1.3f, 0.02f);
        }

        // Holds the boss margin inside the ring's edge.
        protected static void KeepInsideRing(RunController run, Enemy e, float margin)
        {
            e.pos = run.Vortex.PullInside(e.pos, e.radius + margin);
        }
    }
}
