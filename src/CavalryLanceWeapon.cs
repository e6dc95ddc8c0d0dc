using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// The Riding Lance. Every cooldown it thrusts along the direction of travel at the
    /// first enemy within reach, piercing everything on the line. The faster you ride, the
    /// harder the thrust: the factor is (speed / base speed) squared, capped at 3x; below
    /// 10% of base speed it is a flat 0.5x.
    /// </summary>
    [Id("lance")]
    public class CavalryLanceWeapon : WeaponBehaviour
    {
        /// <summary>Cap on the speed factor.</summary>
        public const float MaxFactor = 3f;

        /// <summary>The standstill multiplier - barely a bruise, on purpose.</summary>
        public const float StandFactor = 0.5f;

        // Below this fraction of base speed the lance counts as a stand: 0.5x, not the
        // speed curve.
        const float StandSpeed = 0.1f;

        public override void Tick(RunController run, WeaponInstance w, float dt)
        {
            w.timer -= dt;
            if (w.timer > 0f) return;
            var p = run.Player;
            // With no movement input the last direction is used; if both are zero the thrust has
            // no direction.
            var fwd = p.moveDir != Vector2.zero ? p.moveDir.normalized : p.lastDir.normalized;
            var target = FirstOnLine(run, w, p.pos, fwd);
            // No target on the line means no thrust, and the timer stays expired so it fires the
            // first frame one appears.
            if (target == null) return;
            var atk = new AttackInfo
            {
                origin = p.pos, dir = fwd, target = target, piercing = true
            };
            // The thrust scales with how fast you ride.
            atk.scale *= SpeedFactor(p);
            Thrust(run, w, atk);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, atk);
        }

        /// <summary>The thrust's damage multiplier for the player's current speed: below 10%
        /// of base speed it is 0.5x, otherwise (speed / base) squared, capped at 3. Also
        /// drives the colour and width drawn with the lance.</summary>
        public static float SpeedFactor(Player p)
        {
            // The 0.01 floor avoids dividing by a zero base speed.
            float ratio = p.CurrentSpeed / Mathf.Max(0.01f, p.BaseSpeed);
            if (ratio < StandSpeed) return StandFactor;
            // Double base speed gives 4, capped to 3; half base speed gives 0.25, which is lower
            // than the 0.5 standstill value.
            return Mathf.Min(MaxFactor, ratio * ratio);
        }

        static Enemy FirstOnLine(RunController run, WeaponInstance w, Vector2 a, Vector2 dir)
        {
            Vector2 b = a + dir * w.Range;
            // The query circle covers the whole segment plus half a unit of margin for enemy size.
            foreach (var e in run.Enemies.Query((a + b) * 0.5f, w.Range * 0.5f + 0.5f))
            {
                if (!e.alive) continue;
                if (Geo.DistanceToSegment(e.pos, a, b) > e.radius + w.Config.width) continue;
                // Returns the first hit in query order, which need not be the nearest.
                return e;
            }
            return null;
        }

        static void Thrust(RunController run, WeaponInstance w, AttackInfo atk)
        {
            Vector2 a = atk.origin;
            Vector2 b = a + atk.dir * w.Range;
            // Mirrored thrusts are drawn at 60% opacity.
            float alpha = atk.mirror ? 0.6f : 1f;
            // How hard the thrust hits lights it: steel-blue when weak, gold at full
            // strength, a wider band the harder it hits.
            float t = Mathf.InverseLerp(StandFactor, MaxFactor, SpeedFactor(run.Player));
            var col = Palette.WithAlpha(
                Color.Lerp(Palette.WithAlpha(Palette.HeroAttack, 0.55f), Palette.PaleGold,
                    Mathf.Clamp01(t * 1.4f)), alpha);
            float band = w.Config.width * Mathf.Lerp(0.8f, 1.6f, t);
            run.Fx.Line(a, b, band, col, 0.18f, 16, true);
            // The tip at the far end.
            run.Fx.Spawn(Shapes.Triangle, b, Geo.Angle(atk.dir), Vector2.one * 0.55f,
                Vector2.one * 0.3f, col, Palette.WithAlpha(col, 0f), 0.18f, 16, default(Vector2), false);
            if (t > 0.4f) run.Fx.Bloom(b, 0.5f, Palette.WithAlpha(col, 0.5f), 0.15f, 16);
            Sfx.Play("swing", 0.5f, Mathf.Lerp(0.85f, 0.6f, t), 0.02f);
            // Iterates a snapshot so hits that kill or remove enemies do not alter the collection
            // mid-loop.
            foreach (var e in WeaponBehaviour.Snapshot(run.Enemies.Query((a + b) * 0.5f, w.Range * 0.5f + 0.5f)))
            {
                if (Geo.DistanceToSegment(e.pos, a, b) > e.radius + w.Config.width) continue;
                run.Weapons.Hit(w, e, atk, a, 1f);
            }
        }

        public override void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link)
        {
            Thrust(run, w, atk.Mirrored(link.Value));
        }
    }
}
