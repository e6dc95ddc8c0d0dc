/*
 * Holds the game's data in one ScriptableObject that is built in code, not loaded: the static
 * accessor creates it on first use, fills it with the run content and then the meta content, and
 * caches it. Tuning values sit in the config fields and plain numbers, and content sits in lists
 * that the id lookups search one by one. WrathTier maps a count of oaths to the difficulty tier
 * that applies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Все данные игры в одном месте.
    public partial class GameDatabase : ScriptableObject
    {
        private static GameDatabase s_I;
        public static GameDatabase I
        {
            get
            {
                // Every call after the first returns the same cached instance.
                if (s_I != null) return s_I;
                var db = CreateInstance<GameDatabase>();
                // The run content comes first: the meta content refers to its items and enemies.
                db.AddRunContent();
                db.AddMetaContent();
                // The cache is set only after both content passes have run.
                return s_I = db;
            }
        }

        public PlayerConfig player;
        public VortexConfig vortex;
        public ArenaConfig arena;
        public ShrineConfig shrine;
        public ShopConfig shop;
        public BackpackConfig backpack;
        public PhraseConfig phrases;
        public EndlessConfig endless;
        public AltarConfig altar;

        /// <summary>
        /// Content lists searched by the id lookups below; List.Find returns the first match, so
        /// for a duplicate id the entry earlier in the list wins.
        /// </summary>
        public List<ItemConfig> items = new List<ItemConfig>();
        public List<EnemyConfig> enemies = new List<EnemyConfig>();
        public List<ArchetypeConfig> archetypes = new List<ArchetypeConfig>();
        public List<DifficultyConfig> difficulties = new List<DifficultyConfig>();
        public List<ChallengeConfig> challenges = new List<ChallengeConfig>();
        public List<AchievementConfig> achievements = new List<AchievementConfig>();
        public List<TreeNodeConfig> treeNodes = new List<TreeNodeConfig>();
        public List<VowConfig> vows = new List<VowConfig>();

        [Header("Гнев и бесконечный путь")]
        public int wrathMax;
        public int endlessMinOaths;

        [Header("Награды")]
        public int maxRewardParticles;
        public float heartDropChance;
        public float eliteHeartDropChance;
        public float heartDropCooldown;
        public float heartLifetime;
        public float spitChestMinFraction;
        public float spitChestMaxFraction;

        // Lookups by id: null for an unknown or null id.
        public ItemConfig Item(string id) => id == null ? null : items.Find(x => x.id == id);
        public EnemyConfig Enemy(string id) => id == null ? null : enemies.Find(x => x.id == id);
        public ArchetypeConfig Archetype(string id) => id == null ? null : archetypes.Find(x => x.id == id);
        public ChallengeConfig Challenge(string id) => id == null ? null : challenges.Find(x => x.id == id);
        public TreeNodeConfig Node(string id) => id == null ? null : treeNodes.Find(x => x.id == id);
        public VowConfig Vow(string id) => id == null ? null : vows.Find(x => x.id == id);

        /// <summary>Самый высокий порог Гнева, до которого дотягивают клятвы (иначе первый)</summary>
        public DifficultyConfig WrathTier(int oaths)
        {
            // For tiers with wrathFrom 0, 3 and 6 and oaths = 4, tiers 0 and 3 qualify and 3 is
            // kept; with equal wrathFrom values the strict > keeps the one listed first.
            DifficultyConfig best = null;
            foreach (var d in difficulties)
                if (d.wrathFrom <= oaths && (best == null || d.wrathFrom > best.wrathFrom))
                    best = d;
            // When no tier's wrathFrom is reached, the first entry in list order is used, whatever
            // its threshold; an empty list gives null.
            return best ?? (difficulties.Count > 0 ? difficulties[0] : null);
        }
    }
}
