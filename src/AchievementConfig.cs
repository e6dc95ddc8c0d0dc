/*
 * One achievement as data: what it counts (type), its target (killCount, for every type), the
 * enemy, weapon, challenge or stat key that the type refers to, and its reward in souls, gold,
 * great souls and unlocked items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Что считает трофей; Kills — убийства врага enemy.
    public enum AchievementType
    {
        Kills,
        ShrineBonuses,
        ElementStacks,
        WeaponKills,
        PitSouls,
        Runs,
        ShopPurchases,
        RemainsBroken,
        MinionKills,
        AltarNodes,
        Total,
        BestRun,
        GoldHeld,
        ItemLevel,
        Challenge,
        HubPlace,
    }

    [CreateAssetMenu(menuName = "Teeth/Achievement Config")]
    public class AchievementConfig : ScriptableObject
    {
        public string id;
        public AchievementType type;
        [Tooltip("Цель для любого типа трофея")]
        public int killCount;
        public EnemyConfig enemy;
        public ItemConfig weapon;
        public ChallengeConfig challenge;
        [Tooltip("Ключ счётчика (Total, BestRun) или место хаба (HubPlace)")]
        public string stat;

        [Header("Награда")]
        public int rewardSouls;
        public int rewardGold;
        public int rewardGreatSouls;
        public List<ItemConfig> unlocks = new List<ItemConfig>();

        /// <summary>
        /// Only currency counts here: an achievement whose only reward is unlocked items returns
        /// false.
        /// </summary>
        public bool HasReward => rewardSouls > 0 || rewardGold > 0 || rewardGreatSouls > 0;
    }
}
