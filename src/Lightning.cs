using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Charge stacks on enemies and the lightning they release.
    public static class Lightning
    {
        public const int Threshold = 2;            // charges that call a bolt
        public const float TargetCooldown = 1f;    // a target takes a bolt at most once a second
        public const int OverloadFactor = 3;       // at full charge: a triple strike, every charge spent
        public const int Jumps = 2;                // bolts jump on to this many nearest enemies
        public const float JumpRadius = 2.5f;
        public const float JumpFalloff = 0.75f;    // each paid jump strikes for this share of the last

        public static void Charge(RunController run, WeaponInstance w, Enemy e, int stacks)
        {
            if (!e.alive || stacks <= 0 || Enemy.EffectsSealed) { return; }
            int before = e.chargeStacks;
            e.chargeStacks = Mathf.Min(Enemy.MaxChargeStacks, before + stacks * Enemy.HeroElementScale);
            run.Loot.elementStacks += e.chargeStacks - before;
            run.Loot.Add("charges", e.chargeStacks - before);
            float now = run.Enemies.Now;
            // The weapon whose charge reached the mark launches the lightning.
            if (e.chargeStacks >= Enemy.MaxChargeStacks)
            {
                e.chargeStacks = 0;
                e.lightningReadyAt = now + TargetCooldown;
                Strike(run, w, e, e.pos + Vector2.up * 2f, OverloadFactor);
                return;
            }
            if (e.chargeStacks < Threshold || now < e.lightningReadyAt) { return; }

            // Copper wire adds jumps and reach; the superconductor's jumps come free, with no falloff.
            int free = w.superconductFreeJumps;
            int jumps = Jumps + w.lightningJumpBonus + w.stormJumps + free;
            float reach = JumpRadius + w.lightningRadiusBonus;
            var struck = new List<Enemy>();
            Vector2 from = e.pos + Vector2.up * 2f;
            float k = 1f;
            for (Enemy target = e; target != null; )
            {
                target.lightningReadyAt = now + TargetCooldown;
                struck.Add(target);
                Strike(run, w, target, from, k);
                if (struck.Count > jumps) { break; }
                if (struck.Count > free) { k *= JumpFalloff; }
                from = target.pos;
                target = Next(run, from, reach, struck, now);
            }
            Sfx.Play("hit", 0.35f, 2.2f, 0.05f);
        }

        // The nearest enemy in reach that this bolt has not struck and that may take a bolt now.
        private static Enemy Next(RunController run, Vector2 from, float reach, List<Enemy> struck, float now)
        {
            Enemy best = null;
            float bestSq = float.MaxValue;
            foreach (Enemy e in run.Enemies.Query(from, reach))
            {
                float sq = (e.pos - from).sqrMagnitude;
                if (struck.Contains(e) || now < e.lightningReadyAt || !run.Enemies.Visible(e) || sq >= bestSq) { continue; }
                best = e;
                bestSq = sq;
            }
            return best;
        }

        // Damage grows with lightning power; each frost stack on the target adds the superconductor's share.
        private static void Strike(RunController run, WeaponInstance w, Enemy e, Vector2 from, float k)
        {
            run.Fx.Line(from, e.pos, 0.07f, LightningStaffWeapon.ShockColor, 0.15f, Layer.Fx, true);
            run.Fx.Flash(e.pos, e.radius * 1.5f, Palette.WithAlpha(LightningStaffWeapon.ShockColor, 0.6f), 0.12f, Layer.Fx);
            float amount = run.Weapons.LightningPower * run.ElementDamageMultiplier * w.crownMultiplier
                * (1f + w.superconductPerFrost * e.frostStacks) * k;
            run.Enemies.Damage(e, new DamageInfo
            {
                amount = run.Weapons.ElementCrit(e.pos, amount, 1f), source = w.index, from = from, lightning = true
            });
        }
    }
}
