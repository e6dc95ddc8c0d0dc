using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public class WeaponInstance
    {
        // -- the weapon's pile ------------------------------------------------------------------------------------
        public readonly List<CompanionLink> companions = new();                 // the effects this weapon carries, live
        public readonly List<int> neighborUids = new();                         // the uids sitting on this weapon's neighbor wedges
        /// <summary>
        /// Keyed by effect id, so two links of the same effect share one clock.
        /// </summary>
        public readonly Dictionary<int, float> effectReadyAt = new();           // per-effect cooldown clocks (key = effect id)
        public readonly Dictionary<int, object> effectState = new();            // whatever an effect remembers between ticks
        public int index, uid;                               // wheel slot, and the pile's identity
        public ItemConfig Config;
        public int level;
        public string Name;
        public WeaponBehaviour behaviour;
        public float timer;
        public bool hasMinions, burned;
        public float nextEmitAt;
        public float projectileSpeed = 1f;
        public float mirrorFraction;
        public float wallBounceDamage = 1f;                  // the ricochets' damage as a fraction of this weapon's
        public float critMultiplier = 1f;                    // a crit deals this × more
        public float sharpMultiplier = 1f;                   // a sharpened shot deals this many times more
        public float crownMultiplier = 1f;                   // lightning deals this × what it would
        public float lasting = 1f;                           // how much longer this weapon's effects run
        public int pierceCount, wallBounces, ricochets;
        public float ricochetRadius;
        public float critChance;
        public int sharpEvery, attackCount;
        public float minionDamageBonus;
        public int minionHealthBonus;
        public bool bannered;
        public int extraMinions;
        public float luck;                   // chance to re-roll a missed chance
        public float spiralDamage = 1f, spiralFlight = 1f;
        public float hasteTime;              // seconds of hasted firing left
        public float hasteFactor = 1f;       // firing-rate mult while hasted
        public float reachMultiplier = 1f, cooldownMultiplier = 1f, shadowScale = 1f;
        public bool spiral;
        public ItemConfig critSource, sharpSource, eliteSource, mixedSource, crownSource, soulSource, goldSource, momentumSource, farSource;   // who pays for each bonus (for the stats panel)
        public float soulDamagePerSoul, soulDamageMax;       // flat bonus per reaped soul
        public float goldDamagePerGold, goldDamageMax;       // flat bonus per coin in hand
        public float momentumBonus;
        public float eliteDamageBonus, mixedElementsBonus, attackSpeedBonus, farDamageBonus;
        public float fearChance, fearTime;
        public object state;                                 // whatever a behaviour keeps between ticks
        public int clarity, resonanceCount;
        public bool resonancePending;                        // a doubled cast is owed to this weapon's next cast start
        public bool ownLightning, doubleAttack, resonanceCell, devourer;
        public WeaponInstance shadowOf;                      // null normally; on a cast clone, the weapon it wears
        public WeaponInstance shadowOwner;                   // the weapon that queued this clone
        public int lightningJumpBonus;                       // jumps your pile added to a riding strike
        public float lightningRadiusBonus;                   // reach your pile added to a riding strike
        public int burnCapBonus, burnCapPower;
        public int poisonCapBonus, poisonCapPower;
        public int stormJumps;
        public ItemConfig stormSource;
        public bool permafrost;
        public float freezeBonus;                            // seconds added to every freeze this weapon lands
        public float superconductPerFrost;
        public int superconductFreeJumps;

        // A chance roll for this weapon; luck gives a missed roll a second try.
        public bool Chance(float p)
        {
            if (p >= 1f) return true;
            if (p <= 0f) return false;
            if (UnityEngine.Random.value < p) return true;
            // Luck of at least 1 always grants the re-roll; otherwise the re-roll itself happens
            // with probability luck. For example p 0.5 with luck 1 gives 0.75.
            return luck > 0f && (luck >= 1f || UnityEngine.Random.value < luck) && UnityEngine.Random.value < p;
        }

        public float Damage => Config.DamageAtLevel(level);

        /// <summary>
        /// Dividing by Haste means doubled haste halves the cooldown.
        /// </summary>
        public float Cooldown => Config.CooldownAtLevel(level) * cooldownMultiplier / Haste;
        /// <summary>
        /// Every factor multiplies; the per-weapon haste applies only while hasteTime is left.
        /// </summary>
        public float Haste => (hasteTime > 0f ? hasteFactor : 1f) * ZoneHaste * RageHaste * FuryHaste * (1f + attackSpeedBonus);
        /// <summary>
        /// Shared by every weapon, so changing one changes every weapon's Cooldown at once.
        /// </summary>
        public static float FuryHaste = 1f, ZoneHaste = 1f, RageHaste = 1f;   // live boosts every weapon's Haste reads
        public float Range => Config.RangeAtLevel(level) * reachMultiplier;
        // Reach for any radius, with the pile's bonus
        public float Reach(float radius) => radius * reachMultiplier;
        /// <summary>
        /// Base ceiling 10; for example a bonus of 2 and power of 1 gives 13 stacks.
        /// </summary>
        public int BurnCap => 10 + burnCapBonus + burnCapPower;   // the burn-stack ceiling on one enemy
        public int PoisonCap => 10 + poisonCapBonus + poisonCapPower;
        public float FreezeSeconds(float baseSeconds) => baseSeconds + freezeBonus;
    }

}
