using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Все данные игры в одном месте.
    public class GameDatabase : ScriptableObject
    {
        public static GameDatabase I => throw new NotImplementedException();

        public PlayerConfig player;
        public VortexConfig vortex;
        public ArenaConfig arena;
        public ShrineConfig shrine;
        public ShopConfig shop;
        public BackpackConfig backpack;
        public PhraseConfig phrases;
        public EndlessConfig endless;
        public AltarConfig altar;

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

        public ItemConfig Item(string id) { throw new NotImplementedException(); }
        public EnemyConfig Enemy(string id) { throw new NotImplementedException(); }
        public ArchetypeConfig Archetype(string id) { throw new NotImplementedException(); }
        public ChallengeConfig Challenge(string id) { throw new NotImplementedException(); }
        public TreeNodeConfig Node(string id) { throw new NotImplementedException(); }
        public VowConfig Vow(string id) { throw new NotImplementedException(); }
        public DifficultyConfig WrathTier(int oaths) { throw new NotImplementedException(); }
    }
}
