using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public class Enemy
    {
        public EnemyConfig cfg;
        public EnemyBehaviour behaviour;

        public Vector2 pos;
        public Vector2 vel;
        public Vector2 knock;     // extra push inflicted by weapons
        public Vector2 facing = Vector2.down;

        public float hp;
        public float maxHp;
        public float radius;
        public bool alive;

        /// <summary>
        /// One slot per hit source, used for per-source hit timing; a source index of 80 or more
        /// would be out of range.
        /// </summary>
        public readonly float[] lastHitAt = new float[80];

        // Damage carried past zero on a kill.
        public float overkill;

        // Heavy-shot tag.
        public float heavyUntil;
        public float heavyDamage;
        public int heavyWeapon;
        public ItemConfig heavySource;
        public int serial; // distinguishes enemies reusing the same array slot

        // Which item struck the killing blow, and whether the death pays out no reward.
        public ItemConfig killedBy;
        public bool noReward;

        public float flash;          // white-flash timer after being hit (VFX)
        public float tint;           // 0..1 element/state tint amount for the sprite

        // ---- Element statuses ----------------------------------------------
        // Four kinds of stacks that can pile up at once (burning, frost, poison and
        // charge), each capped per element.
        public const int MaxBurnStacks = 10;
        public int burnStacks;      // burning DoT stacks
        public bool burnFresh;      // the last burn tick was at least a second ago, so a new burn ticks at once
        public float fuseReadyAt;
        public float burnTick;      // burn interval accumulator
        public EvilEyeWeapon.Mark evilEye; // non-null while marked by That Evil Eye

        public int armorHitsTaken;
        public bool armorBroken;

        public float shield;
        public float shieldMax;

        // ---- Status effects (timers) ----------------------------------------
        public float stun;       // can't move or act
        public float root;       // can't move (still acts)
        public float vulnerable; // takes extra damage
        public float vulnerableBonus; // fraction of extra damage
        public ItemConfig vulnerableSource; // whoever provided the strongest mark
        // Shock and hunt marks: an extra damage fraction while the timer runs.
        public float shock;       // lightning mark remaining
        public float shockBonus;  // fraction of extra damage
        public float hunt;        // hunt mark remaining
        public float huntBonus;   // fraction of extra damage
        public const int MaxBrands = 10;
        public int brands;        // stacked brand debuffs
        public float brandPerStack;
        public ItemConfig brandSource;
        public float fear;       // runs away from the player
        public float drunk;      // wanders erratically
        public float drunkTurn;  // next random turn while drunk
        public Vector2 drunkDir; // current stumble direction
        public float charm;      // charm time remaining
        public float charmTimer;
        public int charmSource = -1; // who applied the charm; -1: no one
        // While set, no status or element effect sticks.
        public static bool EffectsSealed;
        public static float EffectTimeScale = 1f;
        public static int HeroElementScale = 1;

        public bool Drunk(float seconds)
        {
            // Bosses ignore drunk, charm, fear, root and stun.
            if (cfg.boss || EffectsSealed) return false;
            // Max keeps the longer of the running and new durations; a shorter effect never cuts
            // one short.
            drunk = Mathf.Max(drunk, seconds * EffectTimeScale);
            return true;
        }

        public bool Charmed => charm > 0f;

        public bool Charm(float seconds, int source)
        {
            if (cfg.boss || EffectsSealed) return false;
            charm = Mathf.Max(charm, seconds * EffectTimeScale);
            charmSource = source;
            // Charm overrides fear and drunk.
            fear = drunk = 0f;
            return true;
        }

        public bool Fear(float seconds)
        {
            if (cfg.boss || EffectsSealed) return false;
            fear = Mathf.Max(fear, seconds * EffectTimeScale);
            return true;
        }

        public void Shock(float seconds, float bonus)
        {
            if (EffectsSealed) return;
            seconds *= EffectTimeScale;
            // A fresh mark forgets the expired bonus; while active, the larger bonus is kept.
            if (shock <= 0f) shockBonus = 0f;
            shock = Mathf.Max(shock, seconds);
            shockBonus = Mathf.Max(shockBonus, bonus);
        }

        public void Slow(float fraction, float seconds)
        {
            if (EffectsSealed) return;
            seconds *= EffectTimeScale;
            // A stronger slow replaces the fraction; a weaker one only extends the time when no
            // slow is running.
            if (slowTime <= 0f || fraction >= slow) slow = Mathf.Clamp01(fraction);
            slowTime = Mathf.Max(slowTime, seconds);
        }

        public void Root(float seconds)
        {
            if (cfg.boss || EffectsSealed) return;
            root = Mathf.Max(root, seconds * EffectTimeScale);
        }

        public void HuntMark(float seconds, float bonus)
        {
            if (EffectsSealed) return;
            seconds *= EffectTimeScale;
            if (hunt <= 0f) huntBonus = 0f;
            hunt = Mathf.Max(hunt, seconds);
            huntBonus = Mathf.Max(huntBonus, bonus);
        }

        public void MakeVulnerable(float seconds, float bonus, ItemConfig source = null)
        {
            if (EffectsSealed) return;
            seconds *= EffectTimeScale;
            if (vulnerable <= 0f) vulnerableBonus = 0f;
            vulnerable = Mathf.Max(vulnerable, seconds);
            // The source is taken on ties too, so an equal mark passes credit to the newer source.
            if (bonus >= vulnerableBonus) vulnerableSource = source;
            vulnerableBonus = Mathf.Max(vulnerableBonus, bonus);
        }

        public float BrandBonus => brands * brandPerStack;

        public int Brand(float perStack, ItemConfig source)
        {
            if (EffectsSealed) return brands;
            // Stacks stop at 10; the per-stack value only rises.
            if (brands < MaxBrands) brands++;
            if (perStack >= brandPerStack)
            {
                brandPerStack = perStack;
                brandSource = source;
            }
            return brands;
        }

        public void Stun(float seconds)
        {
            if (cfg.boss || EffectsSealed) return;
            stun = Mathf.Max(stun, seconds * EffectTimeScale);
        }

        public static readonly Color FearColor = Palette.Hex(0x9A6AD6, 1f);
        public static readonly Color DrunkColor = Palette.Hex(0xD9A441, 1f);
        public static readonly Color CharmColor = Palette.Hex(0xFF7FB4, 1f);

        public float slow;       // fraction, 0..1
        public float slowTime;
        public const float SlowPerFrost = 0.05f;    // each frost stack is a flat 5% slow
        public const float FrozenDamageBonus = 0.4f; // frozen enemies take +40% damage
        public const int MaxFrostStacks = 10;        // frost cap
        public const float BossFrostBonusPerStack = 0.03f; // bosses: +3% damage per consumed stack
        public int thawKeep;     // stacks a freeze thaws back into
        public ItemConfig frostSource; // whoever brought the latest frost
        public bool frostSpread;
        public int frostStacks;
        public float frostIdle;
        public float freeze;
        public float frostFreezeSeconds = 1f;

        // ---- Behaviour state -------------------------------------------------
        public int state;
        public float t0;
        public float t1;
        public float t2;
        public float t3;
        public float phase;
        public Vector2 v0;
        public Vector2 v1;
        public object data;

        // ---- View ------------------------------------------------------------
        public SpriteObj body;
        public SpriteObj detail;
        public EnemyLook look;
        public SpriteObj shadow;
        public SpriteObj hitFx;
        public bool flip;
        public readonly List<SpriteObj> parts = new List<SpriteObj>();

        public float ArtSize => look == null ? radius * 2f : look.Size(radius);
        public bool Grounded => !cfg.flying;
        public float HpFraction => hp / Mathf.Max(1f, maxHp);

        // ---- Rally -----------------------------------------------------------
        public float rally;
        public const float RallySpeedBonus = 0.5f;

        // ---- Poison ----------------------------------------------------------
        // Stacks cap at 10 by default; a source may raise the cap.
        public const int MaxPoisonStacks = 10;
        public const float PoisonTickInterval = 0.5f;
        public int poisonStacks;
        public float poisonTick;
        public ItemConfig poisonArtifact; // artifact that laid the stacks
        public bool Mighty => cfg.elite || cfg.boss;
        public int ElementStacks => burnStacks + chargeStacks + frostStacks + poisonStacks;
        public int ElementKinds => (burnStacks > 0 ? 1 : 0) + (chargeStacks > 0 ? 1 : 0) +
                                   (frostStacks > 0 ? 1 : 0) + (poisonStacks > 0 ? 1 : 0);
        /// <summary>
        /// Apply poison stacks under the given cap (default 10); anything above the cap
        /// stacks nowhere. Returns the stacks landed.
        /// </summary>
        public int Poison(int stacks, int source, ItemConfig artifact = null, int cap = MaxPoisonStacks)
        {
            if (stacks <= 0 || EffectsSealed) return 0;
            // Scaling is applied before the cap, so the scale cannot push past it.
            stacks *= HeroElementScale;
            // A fresh poison resets the tick and the cap, so a raised cap only lasts while stacks
            // remain.
            if (poisonStacks <= 0)
            {
                poisonTick = 0f;
                poisonCap = MaxPoisonStacks;
            }
            poisonCap = Mathf.Max(poisonCap, cap); // the higher cap wins
            int before = poisonStacks;
            poisonStacks = Mathf.Min(poisonCap, poisonStacks + stacks);
            // Counted only on the application that first reaches the cap.
            if (before < poisonCap && poisonStacks >= poisonCap)
                RunController.I?.Loot.Add("poison_max", 1);
            poisonSource = source;
            poisonArtifact = artifact;
            return poisonStacks - before;
        }

        // ---- Frost -----------------------------------------------------------
        /// <summary>
        /// Stacks of frost needed to freeze: 5 against regular enemies, 10 against Mighty
        /// foes (elites and bosses).
        /// </summary>
        public int FreezeThreshold => Mighty ? MaxFrostStacks : 5;

        /// <summary>
        /// Apply frost stacks (capped at 10). Reaching the freeze threshold freezes the enemy
        /// (bosses excepted) and makes it vulnerable; `keepHalf` keeps half the threshold's
        /// stacks through the thaw. Returns the stacks applied.
        /// </summary>
        public int Chill(int stacks, float freezeSeconds, ItemConfig source = null, bool keepHalf = false)
        {
            if (stacks <= 0 || EffectsSealed) return 0;
            stacks *= HeroElementScale;
            int before = frostStacks;
            frostStacks = Mathf.Min(MaxFrostStacks, frostStacks + stacks);
            frostIdle = 0f;
            frostSource = source;
            frostFreezeSeconds = freezeSeconds;
            int applied = frostStacks - before;
            int threshold = FreezeThreshold;
            // Freezes only when crossing the threshold, so further stacks at or above it do not
            // refresh the freeze. Bosses still collect stacks.
            if (frostStacks >= threshold && before < threshold && !cfg.boss)
            {
                freeze = Mathf.Max(freeze, freezeSeconds * EffectTimeScale);
                // With threshold 5 half is 2, with 10 it is 5 (integer division).
                thawKeep = keepHalf ? threshold / 2 : 0;
                RunController.I?.Loot.Add("freezes", 1);
                if (burnStacks > 0) RunController.I?.Loot.Add("burning_freezes", 1);
                MakeVulnerable(freezeSeconds, FrozenDamageBonus, source);
            }
            return applied;
        }

        // ---- Burning / charge ------------------------------------------------
        public int burnCap = MaxBurnStacks;
        public float burnTickAt = float.NegativeInfinity;
        public const int MaxChargeStacks = 10;

        public int chargeStacks;
        public float lightningReadyAt; // per-enemy lightning timer

        public void ClearElements()
        {
            burnStacks = 0;
            burnTick = 0f;
            burnFresh = false;
            burnCap = MaxBurnStacks;
            chargeStacks = 0;
            frostStacks = 0;
            poisonStacks = 0;
            poisonTick = 0f;
            poisonCap = MaxPoisonStacks;
        }

        public int poisonCap = MaxPoisonStacks;
        public int poisonSource = -1;
        public int burnSource = -1;
        public ItemConfig burnArtifact;
        /// <summary>
        /// Apply burning stacks under the given cap (default 10). Unless `spread` is set,
        /// stacks that overflow the cap are handed to the weapons as overflow fire. Returns
        /// the stacks landed.
        /// </summary>
        public int Ignite(int stacks, int source, ItemConfig artifact = null, int cap = MaxBurnStacks, bool spread = false)
        {
            if (stacks <= 0 || EffectsSealed) return 0;
            stacks *= HeroElementScale;
            if (burnStacks <= 0)
            {
                // A new burn ticks at once if the last burn tick was at least a second ago.
                float now = RunController.I != null && RunController.I.Enemies != null
                    ? RunController.I.Enemies.Now : 0f;
                // With no RunController, now is 0 and burnTickAt starts at negative infinity, so
                // the first burn is fresh.
                burnFresh = now - burnTickAt >= 1f;
                burnTick = burnFresh ? 1f : 0f;
                burnCap = MaxBurnStacks;
            }
            // The highest cap wins until the burn ends.
            burnCap = Mathf.Max(burnCap, cap);
            int before = burnStacks;
            burnStacks = Mathf.Min(burnCap, burnStacks + stacks);
            burnSource = source;
            burnArtifact = artifact;
            int landed = burnStacks - before;
            // Stacks 4 on 8 under cap 10 land 2 and pass 2 on as overflow.
            if (!spread && landed < stacks)
            {
                // The overflow goes to the weapons as extra fire.
                RunController.I?.Weapons?.BurnOverflow(this, source, stacks - landed);
            }
            return landed;
        }
    }

    public class KillInfo
    {
        public Enemy enemy;
        public float bonusSeconds;
        public float timeMultiplier = 1f;
    }
}
