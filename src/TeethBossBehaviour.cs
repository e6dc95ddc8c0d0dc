/*
 * Keeps the boss on the vortex ring opposite the player and, each Tick, advances four timers held
 * in the enemy's fields (t0 sector bite, t1 spit fan, t2 summons, t3 flasks) before updating
 * everything still in flight. Live attacks sit in a State object stored in e.data, which OnSpawn
 * creates; the update helpers cast e.data to State, so they need OnSpawn to have run first. Flasks
 * go from ThrowFlask through UpdateFlasks to Shatter, which may leave a puddle for UpdatePuddles.
 * Each tooth sector is added to both run.Vortex.sectors and the State list and is later removed
 * from both, and OnDeath clears whatever is left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Jaw, ring form: pinned to the edge of the perimeter vortex, turning to stay opposite you.
    //   - Bite: a fan of spit projectiles.
    //   - Maw: telegraphs a sector of the perimeter aimed at you, then the teeth in that
    //     sector bite inward and hurt to touch.
    //   - Outside the summon phase it lobs spit flasks that leave puddles.
    [Id("boss_teeth")]
    public class TeethBossBehaviour : BossBehaviour
    {
        /// <summary>
        /// Pairs a sector that is also registered with the vortex with the seconds since it
        /// started; that time covers the telegraph first, then the bite.
        /// </summary>
        internal class SectorAttack
        {
            public ToothSector sector;
            public float time;
        }

        // A lobbed flask: launched from the boss, it arcs into the field and
        // shatters where it lands - blast area that hurts you, and spawns a puddle.
        internal class Flask : EnemyShot
        {
            /// <summary>
            /// The flask travels from `from` to `to` as `time` grows; if anything else clears
            /// `alive` mid-flight, UpdateFlasks releases the view without a blast.
            /// </summary>
            public Vector2 from, to;
            public float time;
            public SpriteObj view;
        }

        // The spit puddle left behind - hurts while it fades, then burns out.
        internal class Puddle
        {
            public Vector2 pos;
            /// <summary>
            /// Seconds left, counting down from flaskPuddleTime scaled by the vow puddle time.
            /// </summary>
            public float life;
            public SpriteObj view;
        }

        internal class State
        {
            public readonly List<SectorAttack> sectors = new List<SectorAttack>();
            public readonly List<Flask> flasks = new List<Flask>();
            public readonly List<Puddle> puddles = new List<Puddle>();
        }

        public override void OnSpawn(RunController run, Enemy e)
        {
            base.OnSpawn(run, e);
            e.t3 = 0; // flask timer
            // Phase is the boss's angle around the vortex centre, in the same units as Geo.Angle;
            // it starts directly opposite the player.
            e.phase = Geo.Angle(run.Player.pos - run.Vortex.C) + 180f;
            e.data = new State();
            if (e.look == null) e.body.sr.sprite = Shapes.Maw;
        }

        public override bool ContactDamage(Enemy e) => true;

        public override void Tick(RunController run, Enemy e, float dt)
        {
            var cfg = e.cfg;
            var vortex = run.Vortex;
            bool summonPhase = InSummonPhase(e);
            // Pinned to the ring, opposite the player; a vortex shift snaps it there at once.
            e.vel = Vector2.zero;
            float toPlayer = Geo.Angle(run.Player.pos - vortex.C);
            if (vortex.Shifting)
            {
                e.phase = toPlayer + 180f;
            }
            else
            {
                // Turns by at most cfg.speed * 12 per second; with speed 2 and dt 0.5 the phase
                // moves up to 12 per tick.
                e.phase = Mathf.MoveTowardsAngle(e.phase, toPlayer + 180f, cfg.speed * 12f * dt);
            }
            // Sits half its own radius inside the rim but never closer than 0.5 to the centre; a
            // vortex radius of 6 and enemy radius of 2 place it 5 from the centre.
            e.pos = vortex.C + Geo.Dir(e.phase) * Mathf.Max(0.5f, vortex.Radius - e.radius * 0.5f);
            e.facing = (vortex.C - e.pos).normalized;

            // Jaws: a sector of the perimeter bares its teeth at you.
            e.t0 += dt;
            // The summon phase cuts the interval to 70%, so a 5 second interval becomes 3.5.
            float sectorInterval = summonPhase ? cfg.sectorInterval * 0.7f : cfg.sectorInterval;
            if (e.t0 >= sectorInterval)
            {
                e.t0 = 0f;
                // The first sector aims at the player's bearing, jittered by up to 15 either way.
                StartSector(run, e, toPlayer + Random.Range(-15f, 15f));
                // In the summon phase a second sector opens on the far side of the ring.
                if (summonPhase)
                {
                    // An offset of 120 to 240 always lands the second sector on the far half of
                    // the ring from the player.
                    StartSector(run, e, toPlayer + Random.Range(120f, 240f));
                }
                Sfx.Play("telegraph", 0.8f, 0.6f, 0.02f);
            }

            // Spit fan.
            e.t1 += dt;
            if (e.t1 >= cfg.attackInterval)
            {
                e.t1 = 0f;
                Fan(run, e.pos, (run.Player.pos - e.pos).normalized, cfg.projectileCount,
                    60f, cfg.projectileSpeed);
            }

            // Summon phase: calls in minions.
            if (summonPhase)
            {
                e.t2 += dt;
                if (e.t2 >= cfg.summonInterval)
                {
                    e.t2 = 0f;
                    Summon(run, e, cfg.summonCount, 2f);
                }
            }
            else if (cfg.flaskInterval > 0)
            {
                // Outside the summon phase it lobs spit flasks.
                e.t3 += dt;
                if (e.t3 >= cfg.flaskInterval)
                {
                    e.t3 = 0f;
                    ThrowFlask(run, e);
                }
            }

            // These run every tick whatever the timers did, so sectors, flasks and puddles already
            // out keep playing through phase changes.
            UpdateSectors(run, e, dt);
            UpdateFlasks(run, e, dt);
            UpdatePuddles(run, e, dt);
        }

        // Spit flask: launched from the boss toward the player's CURRENT position
        // (clamped inside the field), telegraphed on the ground, and lobbed as an arc.
        internal static void ThrowFlask(RunController run, Enemy e)
        {
            var vortex = run.Vortex;
            Vector2 at = run.Player.pos;
            Vector2 toPlayer = at - vortex.C;
            float limit = Mathf.Max(0.1f, vortex.Radius - 0.5f);
            // Pulls the target inside the ring: with vortex radius 8 and the player 10 from the
            // centre, the flask lands 7.5 out along the same bearing.
            if (toPlayer.magnitude > limit) at = vortex.C + toPlayer.normalized * limit;
            at = run.Arena.ClampInside(at, 0.3f);

            // The telegraph lasts exactly the flight time, so it fades as the flask lands.
            run.Fx.TelegraphCircle(at, e.cfg.flaskRadius, e.cfg.flaskFlightTime);
            var view = run.Pool.Get(Props.Flask,
                Props.Tint(Props.Flask, Palette.Toxic), 20);
            view.Position = e.pos;
            view.SetScale(0.7f);
            var flask = new Flask
            {
                from = e.pos, to = at, view = view, pos = e.pos, radius = 0.35f, alive = true
            };
            ((State)e.data).flasks.Add(flask);
            run.Projectiles.TrackFlask(flask);
            Sfx.Play("shoot", 0.6f, 0.5f, 0.02f);
        }

        internal static void UpdateFlasks(RunController run, Enemy e, float dt)
        {
            var list = ((State)e.data).flasks;
            // The 0.05 floor keeps the division below from hitting zero flight time.
            float flight = Mathf.Max(0.05f, e.cfg.flaskFlightTime);
            // Walks backwards so RemoveAt never skips the next entry.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var f = list[i];
                if (!f.alive) // stopped in flight - give it back, no blast
                {
                    run.Pool.Release(f.view);
                    list.RemoveAt(i);
                    continue;
                }
                f.time += dt;
                float t = Mathf.Clamp01(f.time / flight);
                // The sine is 0 at launch and landing and 1 midway, so at t = 0.5 the flask is 2
                // units above the straight line, spun 270 and scaled 1.4x.
                float arc = Mathf.Sin(t * Mathf.PI);
                f.pos = Vector2.Lerp(f.from, f.to, t) + Vector2.up * arc * 2f;
                f.view.Position = f.pos;
                f.view.SetAngle(t * 540f);
                f.view.SetScale(0.7f * (1f + 0.4f * arc));
                if (t >= 1f)
                {
                    // Cleared before Shatter so the projectile tracking no longer treats the flask
                    // as live.
                    f.alive = false;
                    Shatter(run, e, f.to);
                    run.Pool.Release(f.view);
                    list.RemoveAt(i);
                }
            }
        }

        internal static void UpdatePuddles(RunController run, Enemy e, float dt)
        {
            var list = ((State)e.data).puddles;
            float radius = e.cfg.flaskPuddleRadius;
            // The puddle uses half the player's radius, a tighter check than the shatter blast,
            // which uses the full radius.
            float hitR = radius + run.Player.Radius * 0.5f;
            float lifeScale = run.Vows?.PuddleTime ?? 1f;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var puddle = list[i];
                puddle.life -= dt;
                if (puddle.life <= 0f)
                {
                    run.Pool.Release(puddle.view);
                    list.RemoveAt(i);
                    continue;
                }
                // Sizzles in, holds, grows tired at the end.
                float fresh = Mathf.Clamp01((e.cfg.flaskPuddleTime * lifeScale - puddle.life) / 0.2f);
                float tired = Mathf.Clamp01(puddle.life / 0.5f);
                float wobble = 1f + Mathf.Sin(run.Enemies.Now * 4f + puddle.pos.x) * 0.03f;
                puddle.view.SetScale(radius * 2f * Mathf.Lerp(0.6f, 1f, fresh) * wobble);
                puddle.view.sr.color = HazardSystem.PuddleColor(tired);
                // Calls Hurt on every tick the player stands inside the puddle.
                if ((run.Player.pos - puddle.pos).sqrMagnitude < hitR * hitR)
                {
                    run.Player.Hurt("flask");
                }
            }
        }

        static void Shatter(RunController run, Enemy e, Vector2 at)
        {
            float radius = e.cfg.flaskRadius;
            run.Fx.Flash(at, radius, Palette.Toxic, 0.35f, 22);
            run.Fx.Ring(at, 0.3f, radius, Palette.Toxic, 0.3f, 22);
            run.Fx.Burst(at, Palette.Toxic, 12, 6f, 0.14f, 0.45f, 22);
            Sfx.Play("explode", 0.5f, 1.6f, 0.05f);

            // The blast hits if the player's circle overlaps the flask radius.
            if ((run.Player.pos - at).sqrMagnitude < (radius + run.Player.Radius) * (radius + run.Player.Radius))
            {
                run.Player.Hurt("flask");
            }
            run.Weapons.HurtMinions(at, radius, false);
            // A non-positive puddle time means the flask only blasts and leaves nothing behind.
            if (e.cfg.flaskPuddleTime > 0f)
            {
                var view = run.Pool.Get(Props.Puddle, HazardSystem.PuddleColor(1f), -4);
                view.Position = at;
                // This starting scale holds only until the next UpdatePuddles call rescales it
                // from the puddle radius.
                view.SetScale(e.cfg.flaskPuddleRadius * 1.2f);
                ((State)e.data).puddles.Add(new Puddle
                {
                    pos = at,
                    life = e.cfg.flaskPuddleTime * (run.Vows?.PuddleTime ?? 1f),
                    view = view
                });
            }
        }

        void StartSector(RunController run, Enemy e, float angle)
        {
            var sector = new ToothSector
            {
                angle = angle,
                halfWidth = e.cfg.sectorWidthDeg * 0.5f,
                telegraph = true,
                depth = e.cfg.sectorDepth
            };
            // Registered with the vortex, which holds the telegraph, extend and depth state, and
            // with the boss's own list, which tracks timing and removal.
            run.Vortex.sectors.Add(sector);
            ((State)e.data).sectors.Add(new SectorAttack { sector = sector });
        }

        void UpdateSectors(RunController run, Enemy e, float dt)
        {
            var list = ((State)e.data).sectors;
            var cfg = e.cfg;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var a = list[i];
                a.time += dt;
                // Negative while telegraphing; from zero on, t measures the bite itself.
                float t = a.time - cfg.sectorTelegraph;
                var s = a.sector;
                if (t < 0f) continue; // still telegraphing
                s.telegraph = false;

                // Snap out in 0.12s, hold, then ease back in.
                if (t < 0.12f) s.extend = t / 0.12f;
                else if (t < 0.12f + cfg.sectorHold) s.extend = 1f;
                else s.extend = 1f - (t - 0.12f - cfg.sectorHold) / 0.25f;

                // Teeth only hurt while more than 40% extended. Extension reaches 1 in 0.12
                // seconds, holds for sectorHold, then drops by 4 per second; with a 0.5 hold, t =
                // 0.745 gives 0.5.
                if (s.extend > 0.4f)
                {
                    Vector2 toPlayer = run.Player.pos - run.Vortex.C;
                    // The inner edge of the bite: vortex radius 10, depth 0.3 and full extension
                    // put it at 7, so the player is hit within the sector's half-width once their
                    // outer edge passes 7.
                    float band = run.Vortex.Radius * (1f - s.depth * s.extend);
                    // Hurt is checked last, so it is only called when the player is inside the
                    // sector, and the sound plays only when Hurt returns true.
                    if (Mathf.Abs(Mathf.DeltaAngle(Geo.Angle(toPlayer), s.angle)) < s.halfWidth &&
                        toPlayer.magnitude + run.Player.Radius > band &&
                        run.Player.Hurt("teeth"))
                    {
                        Sfx.Play("teeth", 1f, 0.8f, 0.02f);
                    }
                }

                // The t > 0.12 guard keeps the sector from being dropped at the very start of the
                // bite, when extend is still 0.
                if (s.extend <= 0f && t > 0.12f)
                {
                    run.Vortex.sectors.Remove(s);
                    list.RemoveAt(i);
                }
            }
        }

        public override void OnDeath(RunController run, Enemy e)
        {
            // Removes live sectors from the vortex and hands every flask and puddle view back to
            // the pool so nothing outlives the boss.
            if (e.data is State st)
            {
                foreach (var a in st.sectors) run.Vortex.sectors.Remove(a.sector);
                foreach (var f in st.flasks)
                {
                    f.alive = false;
                    run.Pool.Release(f.view);
                }
                foreach (var p in st.puddles) run.Pool.Release(p.view);
            }
            e.data = null;
        }

        public override void UpdateView(RunController run, Enemy e)
        {
            // Adds 90 to the phase so the sprite lines up with the ring; the pulse swings scale by
            // 5% either way.
            e.body.SetAngle(e.phase + 90f);
            float pulse = 1f + Mathf.Sin(run.Enemies.Now * 5f) * 0.05f;
            e.body.SetScale(e.ArtSize * pulse);
        }
    }
}
