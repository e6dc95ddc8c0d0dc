/*
 * Runs the cupid minion and the behaviour of the monsters its arrows charm. LovePactWeapon keeps
 * one Cupid in w.state: Tick moves it around the hero, takes contact damage, counts down its
 * respawn and fires homing arrows, and OnHit may charm the monster an arrow strikes. The weapon
 * runner reaches the cupid through MinionCount, MinionPositions, HurtMinions, FindMinion and
 * EatMinion, all of which ignore it while its hp is zero or less. CharmBrain.Tick drives each
 * charmed monster, looking up its owning weapon by the index in charmSource and picking an action
 * from the monster's configured behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teeth
{
    /// <summary>
    /// A war cupid circles the hero and fires heart arrows on its own. An arrow
    /// may charm the monster it hits, which then fights for the hero until the
    /// charm runs out. The cupid itself can be worn down and vanishes for a spell.
    /// </summary>
    [Id("love_pact")]
    public class LovePactWeapon : WeaponBehaviour
    {
        const int   Health     = 2;     // hits it can take
        const float Orbit      = 1.5f;  // how far from the hero it circles
        const float OrbitSpeed = 110f;  // degrees per second
        const float Respawn    = 4f;    // time it stays gone
        const float Size       = 0.5f;  // world units
        const float HurtCooldown = 0.5f;
        const float ArrowSpeed = 13f;

        public override void Init(RunController run, WeaponInstance w)
        {
            // Starting hp is the base 2 plus the runner-wide and per-weapon minion bonuses; the
            // respawn in Tick restores the same sum.
            var c = new Cupid
            {
                pos  = run.Player.pos,
                hp   = Health + WeaponRunner.MinionBonusHealth + w.minionHealthBonus,
                body = run.Pool.Get(Art.Or("World/Minions/cupid", Shapes.Circle),
                    Color.white, 19)
            };
            w.state = c;
            // Overrides the usual reload for the first shot only; after each shot the timer is
            // reset to w.Cooldown.
            w.timer = 0.8f; // a first arrow comes quickly
        }

        public override void Burn(RunController run, WeaponInstance w)
            => run.Pool.Release(((Cupid)w.state).body);

        public override int MinionCount(WeaponInstance w)
            => ((Cupid)w.state).hp > 0 ? 1 : 0;

        public override void MinionPositions(RunController run, WeaponInstance w, List<Vector2> into)
        {
            var c = (Cupid)w.state;
            if (c.hp > 0) into.Add(c.pos);
        }

        public override void Tick(RunController run, WeaponInstance w, float dt)
        {
            var c = (Cupid)w.state;
            c.time += dt;

            // While dead the body is kept fully transparent instead of being released, so the same
            // pooled sprite comes back on respawn.
            if (c.hp <= 0)
            {
                c.body.sr.color = Palette.WithAlpha(Color.white, 0f);
                c.respawn -= dt;
                // Once respawn runs out, the cupid reappears at the hero and carries on through
                // the rest of this tick.
                if (c.respawn > 0f) return;
                c.hp  = Health + WeaponRunner.MinionBonusHealth + w.minionHealthBonus;
                c.pos = run.Player.pos;
                run.Fx.Burst(c.pos, Enemy.CharmColor, 8, 3f, 0.08f, 0.35f, 18);
            }

            var player = run.Player.pos;
            // The orbit angle is in degrees, scaled by the minion speed at the cupid's spot; a
            // small sine bob of 0.25 units is added on top.
            c.angle += OrbitSpeed * run.Weapons.MinionSpeed(c.pos) * dt;
            var point = player + Geo.Dir(c.angle) * Orbit
                + Vector2.up * 0.25f * Mathf.Sin(c.time * 3f);

            var before = c.pos;
            // Frame-rate independent easing: at dt = 1/60 the factor is 1 - e^(-0.133), about
            // 0.125, so the cupid closes an eighth of the gap each frame.
            c.pos = Vector2.Lerp(c.pos, point, 1f - Mathf.Exp(-8f * dt));
            // The 0.005 dead zone keeps tiny sideways jitter from flipping the sprite back and
            // forth.
            if (c.pos.x - before.x > 0.005f)      c.flip = false;
            else if (c.pos.x - before.x < -0.005f) c.flip = true;

            if (c.hurtTimer > 0f) c.hurtTimer -= dt;
            else
            {
                // Any living enemy within 0.2 units deals one wound; the break limits it to one
                // per tick, and Wound's cooldown spaces later ones.
                foreach (var e in run.Enemies.Query(c.pos, 0.2f))
                {
                    if (!e.alive) continue;
                    Wound(run, c);
                    break;
                }
            }
            // A wound this tick may have just killed it, so it neither draws nor fires.
            if (c.hp <= 0) return;

            Draw(c);

            // The reload counts down faster under minion haste; it is reset only after an actual
            // shot, so with no target it retries every tick.
            w.timer -= dt * run.Weapons.MinionHaste(c.pos);
            if (w.timer > 0f) return;

            var visible = new List<Enemy>();
            foreach (var e in run.Enemies.Query(c.pos, w.Range))
                if (run.Enemies.Visible(e)) visible.Add(e);
            if (visible.Count == 0) return;

            // A random visible enemy is passed through MinionTarget, which may hand back a
            // different enemy or null.
            var target = run.Weapons.MinionTarget(visible[Random.Range(0, visible.Count)]);
            if (target == null || !target.alive) return;

            var shot = new AttackInfo
            {
                origin   = c.pos,
                dir      = (target.pos - c.pos).normalized,
                target   = target,
                minion   = true,
                scale    = AttackInfo.CurrentScale * (1f + w.minionDamageBonus)
            };
            Shoot(run, w, shot, target);

            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, shot);
        }

        static void Shoot(RunController run, WeaponInstance w, AttackInfo shot, Enemy target)
        {
            var icon = Art.Or("Icons/Ui/heart", Shapes.Diamond);
            // The arrow may travel the weapon range plus the orbit radius, and is aimed at and
            // given the chosen target.
            var p = run.Projectiles.SpawnHero(w, shot, shot.origin, shot.dir,
                ArrowSpeed, w.Range + Orbit, target, icon, new Vector2(0.3f, 0.3f), face: true);
            // A mirrored copy of a shot is drawn at 60% alpha.
            p.view.sr.color = Palette.WithAlpha(Enemy.CharmColor, shot.mirror ? 0.6f : 1f);
            Sfx.Play("shoot", volume: 0.2f, pitch: 1.9f, pitchJitter: 0.05f);
        }

        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo shot)
        {
            // A copy reuses the original target while it lives, otherwise the nearest enemy within
            // range of the shot origin; with neither, nothing is fired.
            var target = shot.target != null && shot.target.alive
                ? shot.target
                : run.Enemies.Nearest(shot.origin, w.Range);
            if (target != null) Shoot(run, w, shot, target);
        }

        public override void OnHit(RunController run, WeaponInstance w, Enemy e, AttackInfo shot)
        {
            // Bosses and monsters already charmed are skipped before the chance roll, which uses
            // the config's fraction.
            if (!e.alive || e.cfg.boss || e.Charmed || !w.Chance(w.Config.fraction)) return;
            // The level value and this weapon's index go to Charm; effects play only if it reports
            // success.
            if (!e.Charm(w.Config.ValueAtLevel(w.level), w.index)) return;

            run.Fx.Burst(e.pos, Enemy.CharmColor, 10, 3f, 0.1f, 0.45f, 13);
            run.Fx.Bloom(e.pos, e.radius * 2.2f, Palette.WithAlpha(Enemy.CharmColor, 0.6f),
                0.25f, 16);
            Sfx.Play("capture", volume: 0.4f, pitch: 1.8f, pitchJitter: 0.05f);
        }

        static void Wound(RunController run, Cupid c)
        {
            // Hits during the cooldown or while already dead do nothing, so a single blow costs at
            // most one hp.
            if (c.hurtTimer > 0f || c.hp <= 0) return;
            c.hp--;
            c.hurtTimer = HurtCooldown;
            c.flash = 1f;
            Sfx.Play("hit", volume: 0.3f, pitch: 1.6f, pitchJitter: 0.05f);

            // The respawn countdown starts only on the killing wound.
            if (c.hp > 0) return;
            c.respawn = Respawn;
            run.Fx.Burst(c.pos, Enemy.CharmColor, 10, 3.5f, 0.09f, 0.4f, 18);
        }

        static void Draw(Cupid c)
        {
            // The hurt flash decays at 6 per second of frame time, so it fades from white-to-pink
            // in about a sixth of a second.
            c.flash = Mathf.Max(0f, c.flash - Time.deltaTime * 6f);
            c.body.Position = c.pos;
            // The body pulses by up to 6% in size; flipping is done with a negative x scale.
            var size = Size * (1f + 0.06f * Mathf.Sin(c.time * 10f));
            c.body.tr.localScale = new Vector3(c.flip ? -size : size, size, 1f);
            c.body.sr.color = Color.Lerp(Color.white, Enemy.CharmColor, c.flash);
        }

        public override bool HurtMinions(RunController run, WeaponInstance w, Vector2 pos, float radius, bool single)
        {
            var c = (Cupid)w.state;
            if (c.hp <= 0) return false;
            var reach = radius + 0.25f;
            // Reach adds 0.25 to the blast radius; the result is true for any living cupid in
            // reach, even when the cooldown keeps Wound from taking hp.
            if ((c.pos - pos).sqrMagnitude >= reach * reach) return false;
            Wound(run, c);
            return true;
        }

        public override void FindMinion(RunController run, WeaponInstance w, Vector2 from,
            ref Vector2 best, ref float bestSq)
        {
            var c = (Cupid)w.state;
            if (c.hp <= 0) return;
            var d = (c.pos - from).sqrMagnitude;
            // Strict less-than leaves an equally near earlier candidate in place.
            if (d < bestSq) { bestSq = d; best = c.pos; }
        }

        public override bool EatMinion(RunController run, WeaponInstance w, Vector2 pos, float radius)
        {
            var c = (Cupid)w.state;
            var reach = radius + 0.25f;
            if (c.hp <= 0 || (c.pos - pos).sqrMagnitude >= reach * reach) return false;
            // Forcing hp to 1 and clearing the cooldown makes the following Wound always kill,
            // whatever hp the cupid had.
            c.hp = 1;
            c.hurtTimer = 0f;
            Wound(run, c);
            return true;
        }

        /// <summary>
        /// Shared state of one cupid; respawn counts down only while hp is zero or less, flash runs
        /// from 1 to 0, and body is the pooled sprite reused across deaths.
        /// </summary>
        class Cupid
        {
            public Vector2 pos;
            public float angle;
            public float time;
            public float hurtTimer;
            public float respawn;
            public float flash;
            public int   hp;
            public bool  flip;
            public SpriteObj body;
        }
    }

    /// <summary>What a charmed monster does; reads the fields set by LovePactWeapon.</summary>
    public static class CharmBrain
    {
        const float BiteInterval = 0.8f;
        /// <summary>
        /// Targets are searched within this range; with none, the monster walks back toward the
        /// hero.
        /// </summary>
        const float SeekRange    = 9f;          // beyond this a tamed monster follows its owner
        const float FollowDistance = 1.8f;      // ...at this distance

        // Ranged varieties keep a grace distance instead of diving into the bodies.
        const float SpitInterval = 1.6f;
        const float SpitRange    = 5f;
        const float SpitSpeed    = 9f;

        const float FlaskInterval = 2.4f;
        const float FlaskRange    = 5.5f;
        const float FlaskRadius   = 1.3f;       // where the acid lands

        /// <summary>
        /// Each Hurt takes a fifth of maxHp, so five hits bring down a monster from full life if
        /// nothing else changes it.
        /// </summary>
        const float HurtShare = 0.2f;           // share of its life lost per hit

        // 15% of its life, never below 3 nor above 40.
        public static float Bite(Enemy e) => Mathf.Clamp(e.maxHp * 0.15f, 3f, 40f);

        static WeaponInstance Owner(RunController run, Enemy e)
        {
            var weapons = run.Weapons.weapons;
            // charmSource is an index into the weapons list; any value outside it counts as no
            // owner.
            return e.charmSource < 0 || e.charmSource >= weapons.Count ? null : weapons[e.charmSource];
        }

        public static void Tick(RunController run, Enemy e, float dt)
        {
            var owner = Owner(run, e);
            // Zeroing charm when the weapon is gone or burned ends the charm.
            if (owner == null || owner.burned) { e.charm = 0f; return; }   // the pact was dissolved

            // One shared timer spaces bites, spits and flask throws, and runs faster under minion
            // haste.
            e.charmTimer -= dt * run.Weapons.MinionHaste(e.pos);
            e.tint = 0f;

            Hearts(run, e, dt);

            // Cases that return handle the whole tick; a break, or a false result from Pray or
            // Blow, falls through to plain melee.
            switch (e.cfg.behaviour)
            {
                case "chest_runner": BringChest(run, owner, e);       return;
                case "worshipper":   if (Pray(run, e, dt)) return;    break;
                case "spitter":      Spit(run, owner, e, dt);         return;
                case "flasker":      Throw(run, owner, e, dt);        return;
                case "exploder":     if (Blow(run, owner, e)) return; break;
                case "bannerman":    Rally(run, e);                   break;
            }
            // A worshipper that reaches here has no shrine to help, so its state is reset to
            // walking.
            if (e.cfg.behaviour == "worshipper") e.state = 0;

            Melee(run, owner, e, dt);
        }

        static float Speed(RunController run, Enemy e) => e.cfg.speed * run.Weapons.MinionSpeed(e.pos);

        static Enemy Target(RunController run, Enemy e, float range)
            => run.Weapons.MinionTarget(run.Enemies.Nearest(e.pos, range));

        /// <summary>Walks at `to` until within `stop`, easing its heading over.</summary>
        static void MoveTo(RunController run, Enemy e, Vector2 to, float stop, float dt)
        {
            var offset = to - e.pos;
            var dist = offset.magnitude;
            // The 0.001 floor keeps the division below from running on a zero distance.
            if (dist <= stop || dist < 0.001f) { e.vel = Vector2.zero; return; }

            var want = offset / dist;
            e.vel = want * Speed(run, e);
            e.facing = Vector2.Lerp(e.facing, want, 1f - Mathf.Exp(-8f * dt)).normalized;
        }

        static void FollowHero(RunController run, Enemy e, float dt)
            => MoveTo(run, e, run.Player.pos, FollowDistance, dt);

        static AttackInfo Attack(Enemy e, Enemy target) => new AttackInfo
        {
            origin = e.pos, dir = (target.pos - e.pos).normalized, target = target, minion = true
        };

        /// <summary>A charmed monster hits for its size.</summary>
        static float Damage(WeaponInstance w, Enemy e, float k = 1f)
            => Bite(e) * k * (1f + w.minionDamageBonus);

        static void Melee(RunController run, WeaponInstance w, Enemy e, float dt)
        {
            var target = Target(run, e, SeekRange);
            if (target == null) { FollowHero(run, e, dt); return; }

            var reach = e.radius + target.radius + 0.25f;
            // Stops at 0.8 of reach so it ends up inside biting range; for radii 0.4 and 0.5 reach
            // is 1.15 and it halts at 0.92.
            MoveTo(run, e, target.pos, reach * 0.8f, dt);

            // A bite needs both contact range and an expired charm timer.
            if ((target.pos - e.pos).magnitude > reach || e.charmTimer > 0f) return;

            e.charmTimer = BiteInterval;
            run.Fx.Line(e.pos, target.pos, 0.07f,
                Palette.WithAlpha(Enemy.CharmColor, 0.8f), 0.12f, 16, true);
            run.Weapons.SecondaryHit(w, target, Attack(e, target), Damage(w, e), e.pos);
        }

        static void Spit(RunController run, WeaponInstance w, Enemy e, float dt)
        {
            var target = Target(run, e, SeekRange);
            if (target == null) { FollowHero(run, e, dt); return; }

            var dist = (target.pos - e.pos).magnitude;
            // Ranged monsters hold position once within range instead of closing in.
            if (dist > SpitRange) MoveTo(run, e, target.pos, SpitRange * 0.8f, dt);
            else e.vel = Vector2.zero;

            if (dist > SpitRange || e.charmTimer > 0f) return;

            e.charmTimer = SpitInterval;
            var shot = Attack(e, target);
            // The spit has no homing target, pierces, and deals a fixed bite-sized damage over
            // SpitRange + 2, that is 7 units.
            var p = run.Projectiles.SpawnHero(w, shot, e.pos, shot.dir, SpitSpeed, SpitRange + 2f,
                null, Shapes.Circle, new Vector2(0.3f, 0.3f), face: false);
            p.pierce = true;
            p.fixedDamage = Damage(w, e);
            p.view.sr.color = Enemy.CharmColor;
            Sfx.Play("shoot", volume: 0.25f, pitch: 1.4f, pitchJitter: 0.05f);
        }

        static void Throw(RunController run, WeaponInstance w, Enemy e, float dt)
        {
            var target = Target(run, e, SeekRange);
            if (target == null) { FollowHero(run, e, dt); return; }

            var dist = (target.pos - e.pos).magnitude;
            if (dist > FlaskRange) MoveTo(run, e, target.pos, FlaskRange * 0.8f, dt);
            else e.vel = Vector2.zero;

            if (dist > FlaskRange || e.charmTimer > 0f) return;

            e.charmTimer = FlaskInterval;
            // The landing point and damage are taken at throw time, so the acid lands where the
            // target stood 0.4 seconds before.
            var at = target.pos;
            var damage = Damage(w, e, 1.5f);
            run.Fx.Line(e.pos, at, 0.05f, Palette.WithAlpha(Enemy.CharmColor, 0.5f), 0.4f, 16, true);

            run.Schedule.After(0.4f, () =>
            {
                // The delayed blast is dropped if the run has ended or the weapon burned in the
                // meantime.
                if (run.Ended || w.burned) return;
                run.Fx.Bloom(at, FlaskRadius, Palette.WithAlpha(Enemy.CharmColor, 0.5f), 0.3f, 16);
                run.Fx.Burst(at, Enemy.CharmColor, 10, 4f, 0.1f, 0.4f, 16);
                Sfx.Play("explode", volume: 0.3f, pitch: 1.8f, pitchJitter: 0.05f);

                var hit = new AttackInfo { origin = at, area = true, piercing = true, minion = true };
                // Hits go over a copy of the query result, so the enemy set can change while they
                // land.
                foreach (var foe in new List<Enemy>(run.Enemies.Query(at, FlaskRadius)))
                    run.Weapons.SecondaryHit(w, foe, hit, damage, at);
            });
        }

        /// <summary>Closes on the target and lets it burst; true while it is busy doing that.</summary>
        static bool Blow(RunController run, WeaponInstance w, Enemy e)
        {
            var target = Target(run, e, SeekRange);
            if (target == null) return false;

            // Charges at 1.2 times its speed and returns true every tick until it is within both
            // radii plus 0.4.
            e.vel = (target.pos - e.pos).normalized * Speed(run, e) * 1.2f;
            e.facing = e.vel.normalized;
            if ((target.pos - e.pos).magnitude > e.radius + target.radius + 0.4f) return true;

            var origin = e.pos;
            // The blast radius is never below 1.8.
            var range = Mathf.Max(1.8f, e.cfg.explodeRadius);
            run.Fx.Bloom(origin, range, Palette.WithAlpha(Enemy.CharmColor, 0.6f), 0.3f, 16);

            var atk = new AttackInfo { origin = origin, area = true, piercing = true, minion = true };
            foreach (var foe in new List<Enemy>(run.Enemies.Query(origin, range)))
                run.Weapons.SecondaryHit(w, foe, atk, Damage(w, e, 3f), origin);

            // Dealing more than its remaining hp kills the exploder, credited to the owning
            // weapon.
            run.Enemies.Damage(e, new DamageInfo { amount = e.hp + 1f, source = w.index, from = origin });
            return true;
        }

        /// <summary>Rallies the other charmed monsters nearby.</summary>
        static void Rally(RunController run, Enemy e)
        {
            const float RallyRange = 3f;
            foreach (var other in run.Enemies.Active)
            {
                if (other == e || !other.alive || !other.Charmed) continue;
                // Taking the larger value never shortens a longer rally; since this runs every
                // tick, nearby allies keep it topped up.
                if ((other.pos - e.pos).sqrMagnitude < RallyRange * RallyRange)
                    other.rally = Mathf.Max(other.rally, RallyTime);
            }
        }

        const float RallyTime = 0.3f;

        /// <summary>Runs to the hero and is spent once it reaches her.</summary>
        static void BringChest(RunController run, WeaponInstance w, Enemy e)
        {
            var to = run.Player.pos - e.pos;
            e.vel = to.normalized * Speed(run, e);
            e.facing = e.vel.normalized;

            // Once it touches the hero, within both radii plus 0.5, it kills itself for the
            // weapon's credit.
            if (to.magnitude > e.radius + run.Player.Radius + 0.5f) return;

            run.Enemies.Damage(e, new DamageInfo
            {
                amount = e.hp + 1f, source = w.index, from = e.pos
            });
        }

        /// <summary>Stands by the current shrine and helps capture it; false when there is none to help.</summary>
        static bool Pray(RunController run, Enemy e, float dt)
        {
            var altar = run.Shrines?.Current;
            if (altar == null || altar.captured) return false;

            // It stands within 0.7 of the capture radius and walks until 0.9 of that, so it stops
            // just inside.
            var keep = run.Shrines.Config.captureRadius * 0.7f;
            var to = altar.pos - e.pos;
            if (to.magnitude > keep)
            {
                e.state = 0;   // walk to it
                MoveTo(run, e, altar.pos, keep * 0.9f, dt);
                return true;
            }

            e.state = 1;       // helping it
            e.vel = Vector2.zero;
            // Help lasts only 0.2 seconds past now, so it has to be renewed each tick while the
            // monster stays.
            altar.helpedUntil = run.Enemies.Now + 0.2f;
            return true;
        }

        /// <summary>A little pink heart floats up now and then.</summary>
        static void Hearts(RunController run, Enemy e, float dt)
        {
            // The chance per tick is dt × 3, about 3 hearts per second on average; at dt = 1/60
            // that is a 5% roll each frame.
            if (Random.value > dt * 3f) return;
            // With artwork the heart starts near the top of the picture, otherwise just above the
            // collision radius.
            var top = e.look != null ? e.ArtSize * 0.55f : e.radius + 0.2f;
            var at = e.pos + new Vector2(Random.Range(-0.2f, 0.2f), top);
            run.Fx.Spawn(Art.Or("Icons/Ui/heart", Shapes.Diamond), at, 0f,
                Vector2.one * 0.18f, Vector2.one * 0.3f, Enemy.CharmColor,
                Palette.WithAlpha(Enemy.CharmColor, 0f), 0.7f, 13, new Vector2(0f, 0f));
        }

        /// <summary>Hurts the charmed monsters within reach for a share of their life; with `single`, only the first.</summary>
        public static bool Hurt(RunController run, Vector2 pos, float radius, bool single)
        {
            var hurt = false;
            // Works on a copy of the active list, since damage can change it; source -1 ties the
            // damage to no weapon.
            foreach (var e in new List<Enemy>(run.Enemies.Active))
            {
                if (!e.alive || !e.Charmed) continue;
                var reach = radius + e.radius;
                if ((e.pos - pos).sqrMagnitude > reach * reach) continue;

                run.Enemies.Damage(e, new DamageInfo
                {
                    amount = e.maxHp * HurtShare, source = -1, from = pos
                });
                // With single set, only the first charmed monster within reach is hurt.
                if (single) return true;
                hurt = true;
            }
            return hurt;
        }
    }
}
