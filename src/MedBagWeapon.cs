using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// A bag of potions. Every so often a flask drops onto the hero and
    /// shatters into a random effect.
    ///
    /// Rage hastens the weapons and Lightness the hero. Clarity helps the
    /// arsenal instead of the hero: it cuts the reload of a random other weapon
    /// that could use it.
    /// </summary>
    [Id("med_bag")]
    public class MedBagWeapon : WeaponBehaviour
    {
        const float FlightTime = 0.5f;
        const float DropHeight = 2.6f;     // starts this far above the hero

        public static readonly Color RageColor      = Palette.Hex(0xFF5A3C);
        public static readonly Color LightnessColor = Palette.Hex(0x8CF0C0);   // a cool mint
        public static readonly Color ClarityColor   = Palette.Soul;

        public const int MaxClarity = 5;   // how often one weapon can be hurried

        enum Potion { Rage, Lightness, Clarity }

        class Flask
        {
            public Vector2 offset;
            public float   age;
            public Potion  potion;
            public SpriteObj liquid;
            public SpriteObj glass;
        }

        class State
        {
            public readonly List<Flask> flasks = new List<Flask>();
            public SpriteObj rageGlow;
            public SpriteObj lightGlow;
        }

        public override void Init(RunController run, WeaponInstance w)
        {
            w.state = new State();
            // The first flask drops after half a cooldown.
            w.timer = w.Cooldown * 0.5f;
        }

        public override void Burn(RunController run, WeaponInstance w)
        {
            var state = (State)w.state;
            foreach (var f in state.flasks) Release(run, f);
            state.flasks.Clear();
            run.Pool.Release(state.rageGlow);
            run.Pool.Release(state.lightGlow);
            // Both are nulled so Glow won't release them a second time.
            state.rageGlow = state.lightGlow = null;
        }

        public override void Tick(RunController run, WeaponInstance w, float dt)
        {
            var state = (State)w.state;
            TickFlasks(run, w, state, dt);
            DrawGlows(run, w, state);

            w.timer -= dt;
            if (w.timer > 0f) return;

            Drop(run, w, state);
            w.timer = w.Cooldown;
            run.Weapons.RaiseAttack(w, new AttackInfo { origin = run.Player.pos, dir = Vector2.down });
        }

        static void Drop(RunController run, WeaponInstance w, State s)
        {
            // Two always; a third rides along for as long as somebody can still
            // put it to use, so Clarity does not arrive once it stops mattering.
            var kinds = new List<Potion> { Potion.Rage, Potion.Lightness };
            // This only decides whether Clarity can be drawn. The target may be gone by the time
            // the flask lands, so Shatter checks again.
            if (ClarityTarget(run, w, out _)) kinds.Add(Potion.Clarity);

            var kind  = kinds[Random.Range(0, kinds.Count)];
            var color = ColorOf(kind);
            var flask = new Flask
            {
                potion = kind,
                offset = new Vector2(Random.Range(-1.2f, 1.2f), DropHeight),
                liquid = run.Pool.Get(Art.Or("World/Weapons/flask_liquid", Shapes.Circle), color, 17)
            };
            var glass = Art.Get("World/Weapons/flask_glass");
            if (glass != null)
                flask.glass = run.Pool.Get(glass, Color.white, 18);

            Place(run, flask, 0f);
            s.flasks.Add(flask);
            Sfx.Play("swing", volume: 0.3f, pitch: 1.6f, pitchJitter: 0.05f);
        }

        static Color ColorOf(Potion p)
        {
            switch (p)
            {
                case Potion.Lightness: return LightnessColor;
                case Potion.Rage:      return RageColor;
                default:               return ClarityColor;
            }
        }

        /// <summary>`k` goes 0 (still up high) to 1 (landed under her feet).</summary>
        static void Place(RunController run, Flask f, float k)
        {
            var from = run.Player.pos + Vector2.down * 0.2f;
            // Sideways drift shrinks linearly while height falls as 1 − k², so the drop speeds up;
            // at k = 0.5 the flask is at half its drift and 75% of its height.
            var pos = from + new Vector2(f.offset.x * (1f - k), f.offset.y * (1f - k * k));
            // It spins while it falls, and stops spinning when it lands.
            var angle = -k * 400f;

            const float Size = 0.45f;
            f.liquid.Position = pos;
            f.liquid.SetScale(f.glass != null ? Size : Size * 0.6f);
            f.liquid.SetAngle(angle);
            if (f.glass != null)
            {
                f.glass.Position = pos;
                f.glass.SetScale(Size);
                f.glass.SetAngle(angle);
            }
        }

        static void TickFlasks(RunController run, WeaponInstance w, State s, float dt)
        {
            // The loop walks backwards so RemoveAt doesn't skip the next flask.
            for (var i = s.flasks.Count - 1; i >= 0; i--)
            {
                var f = s.flasks[i];
                f.age += dt;
                // Projectile speed shortens the fall; at 2 it lands in 0.25 s.
                var k = Mathf.Clamp01(f.age * w.projectileSpeed / FlightTime);
                Place(run, f, k);
                if (k < 1f) continue;

                // It shatters wherever the hero stands when it lands.
                Shatter(run, w, f);
                Release(run, f);
                s.flasks.RemoveAt(i);
            }
        }

        static void Shatter(RunController run, WeaponInstance w, Flask f)
        {
            var at = run.Player.pos;
            var color = ColorOf(f.potion);
            run.Fx.Flash(at, 0.9f, Palette.WithAlpha(color, 0.6f), 0.3f, 16);
            run.Fx.Ring(at, 0.3f, 1.6f, color, 0.4f, 16);
            run.Fx.Burst(at, color, 8, 4f, 0.1f, 0.35f, 16);
            Sfx.Play("upgrade", volume: 0.4f, pitch: 1.3f, pitchJitter: 0.05f);

            // Potion strength is the level's value scaled by the lasting multiplier.
            var power = w.Config.ValueAtLevel(w.level) * w.lasting;

            switch (f.potion)
            {
                case Potion.Rage:
                    run.Weapons.Rage(power);
                    run.Hud?.Toast(Loc.F("Ярость: оружие на {0}% быстрее", 30));
                    break;

                case Potion.Lightness:
                    run.Weapons.Lightness(power);
                    run.Hud?.Toast(Loc.F("Лёгкость: герой на {0}% быстрее", 25));
                    break;

                case Potion.Clarity:
                    if (!ClarityTarget(run, w, out var target)) break;
                    var cut = w.Config.Value2AtLevel(w.level);
                    // The reload as the game costs it now, and whatever is left.
                    target.cooldownMultiplier *= 1f - cut;
                    target.timer              *= 1f - cut;
                    // This count caps how often one weapon can be hurried at MaxClarity.
                    target.clarity++;
                    run.Hud?.Toast(Loc.F("Ясность ума: {0} перезаряжается на {1}% быстрее",
                        target.Name, Mathf.RoundToInt(cut * 100f)));
                    break;
            }
        }

        /// <summary>A random weapon that can still be hurried along with it.</summary>
        static bool ClarityTarget(RunController run, WeaponInstance self, out WeaponInstance target)
        {
            var pool = run.Weapons.weapons.FindAll(x =>
                x != self && !x.burned && !x.Config.noAttackTime && !x.Config.continuous && x.clarity < MaxClarity);
            target = pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : null;
            return target != null;
        }

        static void DrawGlows(RunController run, WeaponInstance w, State s)
        {
            // Only the first bag in the arsenal draws the glows, so a second
            // one does not draw them again.
            var firstBag = run.Weapons.weapons.Find(x => x.behaviour is MedBagWeapon && !x.burned) == w;
            var pulse = 0.75f + 0.25f * Mathf.Sin(Time.time * 6f);

            // Bags other than the first pass zero, so their glows are released.
            Glow(run, ref s.rageGlow, firstBag ? run.Weapons.rageTime : 0f, RageColor, 1.5f, pulse);
            Glow(run, ref s.lightGlow, firstBag ? run.Weapons.lightnessTime : 0f, LightnessColor, 1.1f, pulse);
        }

        static void Glow(RunController run, ref SpriteObj glow, float left, Color color, float size, float pulse)
        {
            // Once the time runs out, the glow goes back to the pool.
            if (left <= 0f)
            {
                if (glow != null) run.Pool.Release(glow);
                glow = null;
                return;
            }

            if (glow == null)
            {
                // It is created transparent; the alpha is set below in the same call.
                glow = run.Pool.Get(Shapes.Glow, Palette.WithAlpha(color, 0f), -4);
                glow.sr.sharedMaterial = FxMaterials.Unlit;
            }

            // Flickers out over the last second.
            var wink = left < 1f && Mathf.Repeat(left * 6f, 1f) < 0.5f ? 0.4f : 1f;

            glow.Position = run.Player.pos + Vector2.down * 0.2f;
            glow.SetScale(size * (0.95f + 0.05f * pulse));
            glow.sr.color = Palette.WithAlpha(color, 0.35f * pulse * wink);
        }

        static void Release(RunController run, Flask f)
        {
            run.Pool.Release(f.liquid);
            run.Pool.Release(f.glass);
        }
    }
}
