/*
 * Hero weapon behaviours, each registered under an Id and driven once per frame through Tick. Most
 * of them count w.timer down and, once it reaches zero and a target is found, build an AttackInfo,
 * carry out the attack, reset the timer to Cooldown and raise the attack through run.Weapons.
 * Mirror replays an attack as the copy returned by atk.Mirrored, and FireCopy fires straight from
 * the AttackInfo it is handed. Weapons that keep state put it in w.state in Init, and every later
 * call casts it back, so Init must run first. The static effect holds a list of live waves whose
 * pooled ring and glow sprites go back to the pool when the wave ends or the weapon is burned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth {
    // ── static_effect ───────────────────────────────────────────────────
    // A ring of current rolls out from the vortex centre and back again.
    // Each enemy is hit and slowed once on the way out and once on the way
    // back.
    [Id("static")]
    public class StaticEffectWeapon : WeaponBehaviour {
        /// <summary>
        /// Seconds for a wave to go from the centre to the rim; the return leg takes as long, so a
        /// wave lives 1.4 s.
        /// </summary>
        private const float ExpandTime = 0.7f;
        /// <summary>
        /// Extra width added to both sides of the span the ring sweeps in a frame, so enemies close
        /// to the ring line still count.
        /// </summary>
        private const float Band = 0.25f;
        /// <summary>
        /// Slow duration is lerped between these by distance from the centre over rMax: 0.6 s at
        /// the centre, 1.2 s at the rim.
        /// </summary>
        public const float SlowTimeCenter = 0.6f;
        public const float SlowTimeEdge = 1.2f;
        /// <summary>
        /// Slow fraction range at level 1 and at level 6. LevelK blends between the two rows and
        /// RingPower picks a point inside the result: at level 6 with power 0.5 the slow is
        /// Lerp(0.2, 0.4, 0.5) = 0.3.
        /// </summary>
        private const float SlowMinL1 = 0.1f, SlowMaxL1 = 0.25f;
        private const float SlowMinL6 = 0.2f, SlowMaxL6 = 0.4f;

        // Each enemy already caught this wave makes the next hit weaker by
        // this much. Never below MinFalloff.
        private const float FalloffPerEnemy = 0.15f;
        /// <summary>
        /// With 0.15 per enemy already hit, the seventh enemy gets 1 - 0.9 = 0.1 and the eighth
        /// would get -0.05, so it is raised to this floor.
        /// </summary>
        private const float MinFalloff = 0.05f;

        /// <summary>
        /// One ring in flight. prevR is its radius on the previous tick, so the hit test covers the
        /// whole span swept between frames. hitOut and hitBack hold the enemies already struck on
        /// each leg, so an enemy can be hit at most once per leg.
        /// </summary>
        private class Wave {
            public float age;
            public float prevR;
            public bool back;
            public AttackInfo atk;
            public SpriteObj ring;
            public SpriteObj glow;
            public readonly HashSet<Enemy> hitOut = new HashSet<Enemy>();
            public readonly HashSet<Enemy> hitBack = new HashSet<Enemy>();
        }

        private class State {
            public readonly List<Wave> waves = new List<Wave>();
        }

        /// <summary>
        /// 0 when the vortex is at rMin and 1 at rMax; InverseLerp clamps anything outside that
        /// range.
        /// </summary>
        private static float RingPower(RunController run) {
            VortexConfig c = run.Vortex.Config;
            return Mathf.InverseLerp(c.rMin, c.rMax, run.Vortex.Radius);
        }

        /// <summary>
        /// Maps level 1 to 0 and level 6 to 1, and clamps anything above that; level 3 gives 0.4.
        /// </summary>
        private static float LevelK(WeaponInstance w) {
            return Mathf.Clamp01((w.level - 1) / 5f);
        }

        /// <summary>
        /// Blends the config's two per-level values by ring power, so a wider vortex moves the
        /// bonus toward Value2.
        /// </summary>
        public override float FlatDamageBonus(RunController run, WeaponInstance w) {
            return Mathf.Lerp(w.Config.ValueAtLevel(w.level), w.Config.Value2AtLevel(w.level), RingPower(run));
        }

        public override void Init(RunController run, WeaponInstance w) {
            w.state = new State();
            w.ownLightning = true;
        }

        /// <summary>
        /// Returns the sprites of every live wave to the pool and drops the waves.
        /// </summary>
        public override void Burn(RunController run, WeaponInstance w) {
            State s = (State)w.state;
            foreach (Wave wave in s.waves) Release(run, wave);
            s.waves.Clear();
        }

        public override void Tick(RunController run, WeaponInstance w, float dt) {
            State s = (State)w.state;

            // Walks backwards so RemoveAt does not shift waves that are still to be ticked.
            for (int i = s.waves.Count - 1; i >= 0; i--) {
                if (!TickWave(run, w, s.waves[i], dt)) {
                    Release(run, s.waves[i]);
                    s.waves.RemoveAt(i);
                }
            }

            w.timer -= dt;
            // The timer keeps falling below zero while nothing is in range, so a wave launches on
            // the first frame an enemy shows up.
            if (w.timer > 0f) return;
            // Fires only when some enemy lies within the vortex radius of its centre.
            if (run.Enemies.Nearest(run.Vortex.C, run.Vortex.Radius, null) == null) return;

            AttackInfo atk = new AttackInfo();
            atk.origin = run.Vortex.C;
            // The ring is radial, so the direction is only a fixed placeholder.
            atk.dir = Vector2.up;
            atk.area = true;
            atk.piercing = true;
            Launch(run, s, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        private static void Launch(RunController run, State s, AttackInfo atk) {
            Wave wave = new Wave();
            wave.atk = atk;
            // Starts at 0.1, the radius the outward lerp begins from, so the first swept span is
            // not counted from zero.
            wave.prevR = 0.1f;

            // A thin ring of current over a soft glow disc.
            wave.glow = run.Pool.Get(Shapes.Ring, Palette.WithAlpha(Palette.Soul, 0f), Layer.Ground);
            wave.ring = run.Pool.Get(Shapes.RingThin, Palette.WithAlpha(Palette.Soul, 0f), Layer.Fx);
            s.waves.Add(wave);

            Sfx.Play("capture", 0.3f, 0.6f, 0.02f);
        }

        /// <summary>
        /// Moves the wave, hits enemies under it and spawns sparks; returning false once phase
        /// reaches 2 tells Tick to release it.
        /// </summary>
        private static bool TickWave(RunController run, WeaponInstance w, Wave wave, float dt) {
            wave.age += dt;
            Vector2 c = run.Vortex.C;
            // Outer radius sits 0.1 inside the vortex edge and never goes below 0.2; a radius of
            // 1.5 gives 1.4.
            float rMax = Mathf.Max(0.2f, run.Vortex.Radius - 0.1f);
            // Phase 0 to 1 is the outward leg and 1 to 2 the return.
            float phase = wave.age / ExpandTime;
            if (phase >= 2f) return false;

            wave.back = phase > 1f;
            // SmoothStep eases each leg at both ends, so the ring slows near the centre and the
            // rim.
            float r = wave.back
                ? Mathf.Lerp(rMax, 0.1f, Mathf.SmoothStep(0f, 1f, phase - 1f))
                : Mathf.Lerp(0.1f, rMax, Mathf.SmoothStep(0f, 1f, phase));
            float mirrorK = wave.atk.mirror ? 0.55f : 1f;
            // Full alpha on the way out. On the way back it stays full until phase 5/3 and then
            // falls to 0 at phase 2; phase 1.8 gives 0.6.
            float fade = wave.back ? Mathf.Clamp01((2f - phase) * 3f) : 1f;
            // A fast sine keeps the ring's alpha flickering between 0.6 and 1.0 of its base.
            float tremble = 0.8f + 0.2f * Mathf.Sin(wave.age * 60f);

            wave.ring.Position = c;
            wave.ring.SetScale(r * 2f);
            wave.ring.sr.color = Palette.WithAlpha(Palette.Soul, 0.85f * mirrorK * fade * tremble);
            wave.glow.Position = c;
            wave.glow.SetScale(r * 2f + 0.2f);
            wave.glow.sr.color = Palette.WithAlpha(Palette.Soul, 0.18f * mirrorK * fade);

            // Example: prevR 0.5 and r 0.8 give a hit span from 0.25 to 1.05. Using min and max
            // makes this work on the return leg too, where r shrinks.
            float inner = Mathf.Min(wave.prevR, r) - Band;
            float outer = Mathf.Max(wave.prevR, r) + Band;
            // The set for the current leg decides who may still be hit.
            HashSet<Enemy> seen = wave.back ? wave.hitBack : wave.hitOut;
            // A wider vortex and a higher level make the slow stronger.
            float power = RingPower(run);
            float k = LevelK(w);
            float slowPct = Mathf.Lerp(
                Mathf.Lerp(SlowMinL1, SlowMinL6, k),
                Mathf.Lerp(SlowMaxL1, SlowMaxL6, k), power);

            // The query is padded 0.5 past the span's outer edge, and the distance test below
            // narrows it again.
            List<Enemy> near = WeaponBehaviour.Snapshot(run.Enemies.Query(c, outer + 0.5f));
            for (int i = 0; i < near.Count; i++) {
                Enemy e = near[i];
                if (seen.Contains(e) || !run.Enemies.Visible(e)) continue;
                float d = (e.pos - c).magnitude;
                // The enemy's own radius widens the span both ways, so an enemy that only overlaps
                // the band still counts.
                if (d < inner - e.radius || d > outer + e.radius) continue;

                // Each enemy already hit by this wave weakens the next hit.
                float falloff = Mathf.Max(MinFalloff, 1f - FalloffPerEnemy * (wave.hitOut.Count + wave.hitBack.Count));

                seen.Add(e);
                // The point on the ring facing the enemy, passed to Hit as where the blow landed.
                Vector2 point = c + (e.pos - c).normalized * r;
                run.Weapons.Hit(w, e, wave.atk, point, falloff);
                Lightning.Charge(run, w, e, 1);
                // Only enemies that survive the hit are slowed. The slow strength is scaled by
                // atk.scale, and its duration grows with the enemy's distance from the centre.
                if (e.alive) {
                    e.Slow(slowPct * wave.atk.scale,
                        Mathf.Lerp(SlowTimeCenter, SlowTimeEdge, Mathf.Clamp01(d / rMax)));
                    run.Fx.Bloom(e.pos, e.radius * 1.6f, Palette.WithAlpha(Palette.Soul, 0.5f), 0.12f, Layer.Fx);
                }
            }
            // Saved so the next tick's span starts where this one ended.
            wave.prevR = r;

            RunParticles particles = run.Fx.Particles;
            if (particles != null) {
                // Two or three sparks a tick, placed at random angles on the ring. They move along
                // it in a random direction with a small radial drift and fade along with the ring.
                int n = Random.value < 0.5f ? 2 : 3;
                for (int i = 0; i < n; i++) {
                    Vector2 ang = Geo.Dir(Random.Range(0f, 360f));
                    Vector2 tan = new Vector2(-ang.y, ang.x) * (Random.value < 0.5f ? -1f : 1f);
                    particles.Emit(RunParticles.Kind.Spark, Layer.FxHighlight, c + ang * r,
                        tan * Random.Range(2f, 4.5f) + ang * Random.Range(-0.5f, 1f),
                        Palette.WithAlpha(Color.Lerp(Palette.Soul, Color.white, 0.4f), 0.9f * mirrorK * fade),
                        Random.Range(0.04f, 0.07f), Random.Range(0.1f, 0.2f), 0f);
                }
            }
            return true;
        }

        private static void Release(RunController run, Wave wave) {
            run.Pool.Release(wave.ring);
            run.Pool.Release(wave.glow);
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            // A mirrored pulse, a beat after the original.
            AttackInfo copy = atk.Mirrored(link.Value);
            // The copy launches 0.35 s later into the same wave list. It is skipped if the run has
            // ended or the weapon has been burned by then.
            run.Schedule.After(0.35f, delegate {
                if (run.Ended || w.burned) return;
                Launch(run, (State)w.state, copy);
            });
        }
    }

    // ── hungry blade ────────────────────────────────────────────────────
    // A wide swing that draws on the vortex each time it lands; every kill
    // gives back time.

    [Id("hungry_blade")]
    public class HungryBladeWeapon : WeaponBehaviour {
        /// <summary>
        /// Added to the kill's bonusSeconds by OnKill on every kill this weapon gets.
        /// </summary>
        public const float KillRefund = 0.1f;   // seconds of life per kill

        public override void OnKill(RunController run, WeaponInstance w, KillInfo kill) {
            kill.bonusSeconds += KillRefund;
        }

        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;

            Vector2 hero = run.Player.pos;
            // The search reaches 0.3 further than the swing's hit query, so the chosen target can
            // sit just outside it.
            Enemy e = run.Enemies.Nearest(hero, w.Range + 0.3f, null);
            if (e == null) return;

            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            atk.area = true;
            Swing(run, w, atk);
            // Feed runs after the swing on every real attack and drains the vortex.
            Feed(run, w, hero);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        private static readonly Color Blood = Palette.Hex(0xB0303A);

        private static void Swing(RunController run, WeaponInstance w, AttackInfo atk) {
            float r = w.Range;
            float diameter = r * 2f;
            // Mirrored swings are drawn fainter.
            float mirrorK = atk.mirror ? 0.55f : 0.95f;

            float angle = Geo.Angle(atk.dir);
            float half = w.Config.arcDegrees * 0.5f;
            // Two crescents, pushed apart when the arc is wider than 120°.
            float spread = Mathf.Max(0f, half - 60f);
            foreach (float off in new[] { angle - spread, angle + spread }) {
                run.Fx.Spawn(Shapes.Arc, atk.origin, off,
                    Vector2.one * diameter * 0.85f, Vector2.one * diameter,
                    Palette.WithAlpha(Blood, mirrorK), Palette.WithAlpha(Blood, 0f),
                    0.22f, Layer.Fx);
            }

            Sfx.Play("swing", 0.6f, Random.Range(0.7f, 0.8f), 0.02f);

            List<Enemy> near = WeaponBehaviour.Snapshot(run.Enemies.Query(atk.origin, r));
            for (int i = 0; i < near.Count; i++) {
                Enemy e = near[i];
                Vector2 d = e.pos - atk.origin;
                float dist = d.magnitude;
                // The angle the enemy's radius spans as seen from the origin, so enemies partly
                // inside the arc count. Radius 0.3 at distance 1 allows about 16.7°. The 0.01
                // floor keeps the division finite.
                float allow = Mathf.Atan2(e.radius, Mathf.Max(dist, 0.01f)) * Mathf.Rad2Deg;
                // Anything within its own radius plus 0.2 of the origin is hit whatever its angle.
                if (dist > e.radius + 0.2f && Vector2.Angle(atk.dir, d) > half + allow) continue;
                run.Weapons.Hit(w, e, atk, atk.origin, 1f);
            }
        }

        private static void Feed(RunController run, WeaponInstance w, Vector2 hero) {
            // Nothing is drawn when the drain returns zero or less.
            float spent = run.Vortex.Drain(w.Config.duration);
            if (spent <= 0f) return;

            VortexSystem v = run.Vortex;
            Vector2 from = v.C;
            Vector2 rel = hero - from;
            // Point on the vortex rim facing the hero. If the hero is at the centre it falls back
            // to straight up.
            Vector2 port = from + (rel.sqrMagnitude > 0.0001f ? rel.normalized : Vector2.up) * v.Radius;
            run.Fx.Line(port, hero, 0.04f, Palette.WithAlpha(Blood, 0.6f), 0.18f, Layer.Fx, true);
            run.Fx.Bloom(hero, 0.45f, Palette.WithAlpha(Blood, 0.5f), 0.15f, Layer.FxParticles);
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            // Mirrored swings do not call Feed, so they never drain the vortex.
            Swing(run, w, atk.Mirrored(link.Value));
        }
    }

    // ── claws ─────────────────────────────────────────────────────────────
    // Two claw strikes a breath apart, one to each side. Aim is locked on
    // the first; the second starts from wherever the wearer is by then.

    [Id("claws")]
    public class ClawsWeapon : WeaponBehaviour {
        private const float SecondDelay = 0.1f;
        private const float SideAngle = 40f;   // where each crescent points, off the forward line

        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;

            Vector2 hero = run.Player.pos;
            // Same target search as the hungry blade: 0.3 past Range.
            Enemy e = run.Enemies.Nearest(hero, w.Range + 0.3f, null);
            if (e == null) return;

            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            atk.area = true;                 // arc-sector cleave around the aim
            DoubleStrike(run, w, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        private static void DoubleStrike(RunController run, WeaponInstance w, AttackInfo atk) {
            // The first strike sweeps to side +1 and the delayed one to side -1.
            Strike(run, w, atk, 1f);
            // The second scans from where the wearer is when it lands, but
            // keeps the aim of the first. A mirrored strike keeps its origin.
            Vector2 dir = atk.dir;
            run.Schedule.After(SecondDelay, delegate {
                // Only the run ending cancels the second strike.
                if (run.Ended) return;
                AttackInfo second = new AttackInfo();
                second.origin = atk.mirror ? atk.origin : run.Player.pos;
                second.dir = dir;
                second.target = atk.target;
                second.area = true;
                // The copy keeps the first strike's damage scale and mirror flag.
                second.scale = atk.scale;
                second.mirror = atk.mirror;
                Strike(run, w, second, -1f);
            });
        }

        private static void Strike(RunController run, WeaponInstance w, AttackInfo atk, float side) {
            float r = w.Range;
            Vector2 f = atk.dir;
            // Sideways direction of this strike, mirrored by side.
            Vector2 t = Geo.Rotate(f, 90f * side);

            DrawSlash(run, atk.origin, f, t, r, atk.mirror);
            Sfx.Play("swing", 0.5f, Random.Range(1.15f, 1.35f), 0.02f);

            // The hit cone is centred 40° off the aim toward the swing side. With a 90° arc (half
            // 45) and side +1 it covers -5° to 85°.
            Vector2 mid = Geo.Rotate(f, SideAngle * side);
            float half = w.Config.arcDegrees * 0.5f;
            // The push is mostly sideways with some forward, and its length is knockback times 7.
            // Only survivors receive it.
            Vector2 shove = (t * 0.85f + f * 0.35f).normalized * w.Config.knockback * 7f;

            List<Enemy> near = WeaponBehaviour.Snapshot(run.Enemies.Query(atk.origin, r));
            for (int i = 0; i < near.Count; i++) {
                Enemy e = near[i];
                Vector2 d = e.pos - atk.origin;
                float dist = d.magnitude;
                float allow = Mathf.Atan2(e.radius, Mathf.Max(dist, 0.01f)) * Mathf.Rad2Deg;
                // Same hit rule as the hungry blade, but measured around mid, not the aim.
                if (dist > e.radius + 0.2f && Vector2.Angle(mid, d) > half + allow) continue;
                run.Weapons.Hit(w, e, atk, atk.origin, 1f);
                if (e.alive) e.knock += shove;
            }
        }

        // Three thick curved claw marks, bending toward the swing side and
        // thinning toward the tip.
        private static void DrawSlash(RunController run, Vector2 origin, Vector2 f, Vector2 t, float r, bool mirror) {
            // Each mark is a quadratic curve from 0.4 ahead of the origin to 0.75·r ahead. The
            // control point lies past the tip and off to the side, so the curve bows sideways.
            Vector2 from = origin + f * 0.4f;
            Vector2 to = origin + f * (r * 0.75f);
            Vector2 bend = origin + f * (r * 1.05f) + t * (r * 0.8f);
            Color col = Palette.WithAlpha(Palette.HeroAttack, mirror ? 0.55f : 0.95f);

            // c = -1, 0, 1 are the three marks. Their perpendicular offset grows from 0.06 at the
            // root to 0.16 at the tip, and the middle mark is drawn wider.
            for (int c = -1; c <= 1; c++) {
                Vector2 prev = Bezier(from, bend, to, 0f);
                // Nine segments per mark. Later segments are thinner and last a little longer.
                for (int k = 1; k <= 9; k++) {
                    float u = k / 9f;
                    Vector2 cur = Bezier(from, bend, to, u);
                    Vector2 along = (cur - prev).normalized;
                    Vector2 shift = new Vector2(-along.y, along.x) * c * (0.06f + 0.1f * u);
                    float width = Mathf.Lerp(0.09f, 0.03f, u) * (c == 0 ? 1.2f : 0.9f);
                    run.Fx.Line(prev + shift, cur + shift, width, col, 0.14f + 0.06f * u, Layer.Fx, true);
                    prev = cur;
                }
            }
        }

        /// <summary>
        /// Quadratic Bezier: t = 0 gives a, t = 1 gives c, and b pulls the curve toward itself.
        /// </summary>
        private static Vector2 Bezier(Vector2 a, Vector2 b, Vector2 c, float t) {
            float s = 1f - t;
            return s * s * a + 2f * s * t * b + t * t * c;
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            DoubleStrike(run, w, atk.Mirrored(link.Value));
        }
    }

    // ── thrown weapons ─────────────────────────────────────────────────
    [Id("knife")]
    public class KnifeWeapon : WeaponBehaviour {
        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;
            // The knife aims at the nearest enemy within Range and flies Range + 1 before it ends.
            Enemy e = run.Enemies.Nearest(hero, w.Range, null);
            if (e == null) return;
            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            Throw(run, w, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }
        private static void Throw(RunController run, WeaponInstance w, AttackInfo atk) {
            run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir, w.Config.projectileSpeed, w.Range + 1f,
                null, Props.Weapon("knife", Shapes.Diamond), new Vector2(0.5f, 0.16f), false);
            Sfx.Play("swing", 0.3f, 1.6f, 0.02f);
        }
        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            Throw(run, w, atk.Mirrored(link.Value));
        }
        /// <summary>
        /// The copy is thrown as given, with no mirror conversion.
        /// </summary>
        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo atk) { Throw(run, w, atk); }
    }

    [Id("arrow")]
    public class ArrowWeapon : WeaponBehaviour {
        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;
            Enemy e = run.Enemies.Nearest(hero, w.Range, null);
            if (e == null) return;
            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            Shoot(run, w, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }
        private static void Shoot(RunController run, WeaponInstance w, AttackInfo atk) {
            // Arrows fly Range + 1.5, half a unit further than the knife.
            run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir, w.Config.projectileSpeed, w.Range + 1.5f,
                null, Props.Weapon("arrow", Shapes.Triangle), new Vector2(0.75f, 0.14f), false);
            Sfx.Play("shoot", 0.25f, 1.9f, 0.02f);
        }
        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            Shoot(run, w, atk.Mirrored(link.Value));
        }
        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo atk) { Shoot(run, w, atk); }
    }

    [Id("blowpipe")]
    public class BlowpipeWeapon : WeaponBehaviour {
        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;
            Enemy e = run.Enemies.Nearest(hero, w.Range, null);
            if (e == null) return;
            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            Shoot(run, w, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }
        private static void Shoot(RunController run, WeaponInstance w, AttackInfo atk) {
            HeroProjectile p = run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir, w.Config.projectileSpeed,
                w.Range + 1.5f, null, Props.Weapon("needle", Shapes.Triangle), new Vector2(0.6f, 0.09f), false);
            // The needle is tinted toxic, at 0.6 alpha when mirrored.
            p.view.sr.color = Props.Tint(p.view.sr.sprite, Palette.WithAlpha(Palette.Toxic, atk.mirror ? 0.6f : 1f));
            Sfx.Play("shoot", 0.2f, 2.4f, 0.02f);
        }
        public override void OnHit(RunController run, WeaponInstance w, Enemy e, AttackInfo atk) {
            if (!e.alive || atk.noElements) return;
            // Poison stacks come from the level value rounded to the nearest int, with at least 1.
            // Whatever Poison returns is added to the run's elementStacks.
            int stacks = Mathf.Max(1, Mathf.RoundToInt(w.Config.ValueAtLevel(w.level)));
            run.Loot.elementStacks += e.Poison(stacks, w.index, null, w.PoisonCap);
        }
        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            Shoot(run, w, atk.Mirrored(link.Value));
        }
        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo atk) { Shoot(run, w, atk); }
    }

    [Id("purse")]
    public class UsurerPurseWeapon : WeaponBehaviour {
        /// <summary>
        /// Starts as gold, so a Mirror or FireCopy before the first Tick throws gold.
        /// </summary>
        private class State { public bool gold = true; }
        private const int GoldPerThrow = 1;
        private const float PebbleDamage = 0.4f;
        private const float Spacing = 9f;     // degrees between split shots
        private static readonly Color Coin = Palette.Hex(0xF2C14E);
        private static readonly Color Pebble = Palette.Hex(0x8C8579);

        public override void Init(RunController run, WeaponInstance w) { w.state = new State(); }

        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;
            Enemy e = run.Enemies.Nearest(hero, w.Range, null);
            if (e == null) return;

            State s = (State)w.state;
            // One coin pays for the whole spread, however many shots it has. With no coin left the
            // throw becomes pebbles.
            s.gold = run.Loot.gold >= GoldPerThrow;
            if (s.gold) run.Loot.gold -= GoldPerThrow;

            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            // Pebbles deal 0.4 of normal damage through the attack's scale.
            if (!s.gold) atk.scale *= PebbleDamage;
            Throw(run, w, atk, s.gold);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        private static Sprite PurseShot(bool gold) {
            return gold ? Art.Or("World/Arena/coin", Shapes.Circle) : Props.Weapon("pebble", Shapes.Circle);
        }

        private static void Throw(RunController run, WeaponInstance w, AttackInfo atk, bool gold) {
            int count = Mathf.Max(1, Mathf.RoundToInt(w.Config.ValueAtLevel(w.level)));
            // The spread is centred on the aim: 3 shots go at -9°, 0° and 9°, and a single shot
            // goes straight.
            float first = -Spacing * (count - 1) * 0.5f;
            float mk = atk.mirror ? 0.6f : 1f;
            for (int i = 0; i < count; i++) {
                Vector2 d = Geo.Rotate(atk.dir, first + Spacing * i);
                Vector2 size = gold ? new Vector2(0.26f, 0.17f) : new Vector2(0.2f, 0.16f);
                HeroProjectile p = run.Projectiles.SpawnHero(w, atk, atk.origin, d,
                    w.Config.projectileSpeed * Random.Range(0.92f, 1.08f), w.Range + 1f,
                    null, PurseShot(gold), size, false);
                p.view.sr.color = Props.Tint(p.view.sr.sprite, Palette.WithAlpha(gold ? Coin : Pebble, mk));
                p.spin = gold ? 720f : 360f;
            }
            if (gold) Sfx.Play("coin", 0.3f, 1.3f, 0.06f);
            Sfx.Play("swing", 0.3f, gold ? 1.5f : 1.1f, 0.05f);
        }

        /// <summary>
        /// Replays the last throw's kind without spending gold.
        /// </summary>
        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            State s = (State)w.state;
            Throw(run, w, atk.Mirrored(link.Value), s.gold);
        }

        // A copy spends no gold; it throws whatever the wearer last threw:
        // gold if there was gold left, pebbles once it ran dry.
        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo atk) {
            // Throws a single shot along atk.dir, with no spread and no sound.
            State s = (State)w.state;
            Vector2 size = s.gold ? new Vector2(0.26f, 0.17f) : new Vector2(0.2f, 0.16f);
            HeroProjectile p = run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir, w.Config.projectileSpeed,
                w.Range + 1f, null, PurseShot(s.gold), size, false);
            p.view.sr.color = Props.Tint(p.view.sr.sprite, s.gold ? Coin : Pebble);
            p.spin = s.gold ? 720f : 360f;
        }
    }

    // ── spin_knife ───────────────────────────────────────────────────────
    // Spinning knives thrown at random headings from the hero, as many as
    // the level gives, whether or not an enemy is near.

    [Id("spin_knife")]
    public class SpinningKnifeWeapon : WeaponBehaviour {
        private const float SpinDegreesPerSecond = 900f;
        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;

            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            // The heading is random and no target is needed, so this fires on every cooldown.
            atk.dir = Geo.Dir(Random.Range(0f, 360f));
            Throw(run, w, atk);
            // Extra knives beyond the first each get their own heading. Only the first knife's
            // attack is raised.
            int pips = Mathf.Max(1, Mathf.RoundToInt(w.Config.ValueAtLevel(w.level)));
            for (int i = 1; i < pips; i++) {
                AttackInfo more = new AttackInfo();
                more.origin = hero;
                more.dir = Geo.Dir(Random.Range(0f, 360f));
                Throw(run, w, more);
            }
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        private static void Throw(RunController run, WeaponInstance w, AttackInfo atk) {
            // Knives fly only Range, with no extra distance.
            HeroProjectile p = run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir,
                w.Config.projectileSpeed, w.Range, null, Props.Weapon("knife", Shapes.Diamond),
                new Vector2(0.5f, 0.16f), false);
            // Each knife spins one way or the other at random.
            p.spin = Random.value < 0.5f ? SpinDegreesPerSecond : -SpinDegreesPerSecond;
            Sfx.Play("swing", 0.2f, 1.8f, 0.02f);
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            Throw(run, w, atk.Mirrored(link.Value));
        }
        public override void FireCopy(RunController run, WeaponInstance w, AttackInfo atk) { Throw(run, w, atk); }
    }

    // ── knuckles ───────────────────────────────────────────────────────
    // Close-range punches at the nearest enemy in reach, alternating hands.

    [Id("knuckles")]
    public class KnucklesWeapon : WeaponBehaviour {
        /// <summary>
        /// Flipped by every punch, mirrored ones included, so real and mirrored punches share the
        /// hand order.
        /// </summary>
        private class State { public bool right; }

        public override void Init(RunController run, WeaponInstance w) { w.state = new State(); }

        public override void Tick(RunController run, WeaponInstance w, float dt) {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 hero = run.Player.pos;
            Enemy e = InReach(run, w, hero, Vector2.zero);
            if (e == null) return;
            AttackInfo atk = new AttackInfo();
            atk.origin = hero;
            atk.dir = (e.pos - hero).normalized;
            atk.target = e;
            Punch(run, w, atk, e);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        /// <summary>
        /// Picks the visible, living enemy with the smallest surface gap (distance minus radius)
        /// within Range plus the player's radius. A zero dir means any direction; otherwise the
        /// enemy must lie within 60° of dir. When two gaps are equal, the first one found is kept.
        /// </summary>
        private static Enemy InReach(RunController run, WeaponInstance w, Vector2 p, Vector2 dir) {
            float reach = w.Range + run.Player.Radius;
            Enemy best = null;
            float bestGap = float.MaxValue;
            List<Enemy> near = run.Enemies.Query(p, reach);
            for (int i = 0; i < near.Count; i++) {
                Enemy e = near[i];
                if (!e.alive || !run.Enemies.Visible(e)) continue;
                Vector2 d = e.pos - p;
                if (dir != Vector2.zero && Vector2.Angle(dir, d) > 60f) continue;
                float gap = d.magnitude - e.radius;
                if (gap > reach || gap >= bestGap) continue;
                bestGap = gap;
                best = e;
            }
            return best;
        }

        private static void Punch(RunController run, WeaponInstance w, AttackInfo atk, Enemy target) {
            State s = (State)w.state;
            s.right = !s.right;
            Vector2 f = atk.dir;
            // The hand offset is 0.13 to one side of the aim line, with its sign set by the hand.
            Vector2 side = new Vector2(-f.y, f.x) * (s.right ? -0.13f : 0.13f);
            Vector2 from = atk.origin + f * 0.2f + side;
            // The strike line ends on the near surface of the target.
            Vector2 to = target.pos - f * target.radius + side * 0.5f;
            Color col = Palette.WithAlpha(Palette.HeroAttack, atk.mirror ? 0.55f : 0.95f);
            run.Fx.Line(from, to, 0.11f, col, 0.07f, Layer.Fx, true);
            run.Fx.Spawn(Shapes.Circle, to, 0f, Vector2.one * 0.22f, Vector2.one * 0.42f,
                col, Palette.WithAlpha(col, 0f), 0.09f, Layer.FxHighlight);
            Sfx.Play("hit", 0.22f, Random.Range(1.5f, 1.8f), 0.05f);
            run.Weapons.Hit(w, target, atk, atk.origin, 1f);
            // Only survivors are knocked back along the aim.
            if (target.alive) target.knock += f * w.Config.knockback * 7f;
        }

        // The mirrored punch goes to the nearest enemy in reach behind the
        // wearer, if there is one.
        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) {
            Vector2 behind = -atk.dir;
            // Searches a 60° cone pointing away from the original attack's direction, from where
            // the player is now.
            Enemy target = InReach(run, w, run.Player.pos, behind);
            if (target == null) return;
            AttackInfo copy = atk.Mirrored(link.Value);
            copy.origin = run.Player.pos;
            copy.dir = (target.pos - run.Player.pos).normalized;
            copy.target = target;
            Punch(run, w, copy, target);
        }
    }
}
