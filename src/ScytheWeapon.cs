/*
 * Swings a scythe in a full circle around the player whenever the weapon's timer runs out and an
 * enemy is within reach. Tick flips the stored direction, builds one area attack aimed at the
 * nearest enemy, runs Sweep, resets the timer to Cooldown and then raises the attack event. Sweep
 * fires six 60° slices spread over SweepTime: the first at once, the rest through the run's
 * scheduler. All six share one hit set, so an enemy is struck at most once per sweep. Mirror
 * starts an extra sweep against the stored direction, using a scaled copy of the attack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Sweeps a full circle around the player in six slices, turning the other way each swing.
    [Id("scythe")] public class ScytheWeapon : WeaponBehaviour
    {
        const int Steps = 6;
        const float SweepTime = 0.24f;
        public const int SoulsPerDamage = 10;

        class State { public bool clockwise; }

        public override void Init(RunController run, WeaponInstance w) => w.state = new State();

        // one flat damage per SoulsPerDamage reaped souls, up to the weapon's value
        public override float FlatDamageBonus(RunController run, WeaponInstance w)
            => Mathf.Min(run.Loot.souls / SoulsPerDamage, w.Config.ValueAtLevel(w.level));

        public override void Tick(RunController run, WeaponInstance w, float dt)
        {
            w.timer -= dt;
            if (w.timer > 0f) return;
            Vector2 from = run.Player.pos;
            // The extra 0.3 lets a swing start on an enemy just beyond the reach that Slice uses.
            var target = run.Enemies.Nearest(from, w.Range + 0.3f, null);
            if (target == null) return;
            var st = (State)w.state;
            st.clockwise = !st.clockwise;
            var atk = new AttackInfo { origin = from, dir = (target.pos - from).normalized, target = target, area = true };
            Sweep(run, w, atk, st.clockwise);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        static void Sweep(RunController run, WeaponInstance w, AttackInfo atk, bool clockwise)
        {
            float sign = clockwise ? -1f : 1f;
            // Slice i is centered at start + sign*60*i + sign*30, so slice 0 sits on the aim. For
            // example, aiming at 90° counter-clockwise (sign 1) gives start 60 and slice centers
            // 90, 150, 210 and so on, six slices covering 360°.
            float start = Geo.Angle(atk.dir) - sign * 30f;
            var hit = new HashSet<Enemy>();
            Sfx.Play("swing", 0.55f, 0.6f, 0.02f);
            for (int i = 0; i < Steps; i++)
            {
                // Each scheduled closure captures its own copy of the index; capturing i itself
                // would give every delayed slice the same final value.
                int step = i;
                if (step == 0) Slice(run, w, atk, start, sign, step, hit);
                else run.Schedule.After(SweepTime * step / Steps, () => Slice(run, w, atk, start, sign, step, hit));
            }
        }

        // one 60° slice of the sweep; each enemy is hit once per sweep
        static void Slice(RunController run, WeaponInstance w, AttackInfo atk, float start, float sign, int step, HashSet<Enemy> hit)
        {
            // Delayed slices can land after the run ends or the weapon wears out, and then do
            // nothing.
            if (run.Ended || w.burned) return;
            Vector2 from = run.Player.pos;
            float reach = w.Range;
            // The sweep follows the player's position when the slice fires, while start was fixed
            // when the sweep began.
            float angle = start + sign * 60f * step + sign * 30f;
            float alpha = atk.mirror ? 0.55f : 0.9f;
            run.Fx.Spawn(Shapes.Arc, from, angle, Vector2.one * reach * 2f * 0.92f, Vector2.one * reach * 2f,
                Palette.WithAlpha(Palette.HeroAttack, alpha), Palette.WithAlpha(Palette.HeroAttack, 0f), 0.2f, 16, default, false);
            // A snapshot is walked because hits can kill enemies and change the live query list.
            foreach (var e in Snapshot(run.Enemies.Query(from, reach)))
            {
                if (hit.Contains(e)) continue;
                var to = e.pos - from;
                float dist = to.magnitude;
                float pad = Mathf.Atan2(e.radius, Mathf.Max(dist, 0.01f)) * Mathf.Rad2Deg;
                // An enemy within its radius plus 0.25 of the player is hit at any angle.
                // Otherwise the slice's 30° half-width is widened by the enemy's angular radius,
                // so a large body that only partly overlaps the slice still counts.
                if (dist > e.radius + 0.25f && Mathf.Abs(Mathf.DeltaAngle(angle, Geo.Angle(to))) > 30f + pad) continue;
                hit.Add(e);
                run.Weapons.Hit(w, e, atk, from, 1f);
                if (e.alive && dist > 0.001f) e.knock += to / dist * w.Config.knockback * 5f;
            }
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link)
        {
            var st = (State)w.state;
            // link.Value becomes the mirrored copy's damage fraction, multiplied into the attack's
            // own scale.
            Sweep(run, w, atk.Mirrored(link.Value), !st.clockwise);
        }
    }
}
