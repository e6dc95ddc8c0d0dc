/*
 * Backpack settings: the grid width and height, the cells open at the start, the starting items,
 * and how weapon and artifact damage and cooldown grow with each level up to maxLevel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Поле рюкзака и рост предметов с уровнем.
    [CreateAssetMenu(menuName = "Teeth/Backpack Config")]
    public class BackpackConfig : ScriptableObject
    {
        public int width;
        public int height;
        [Tooltip("Клетки, открытые на старте")]
        public RectInt startOpen;
        public List<ItemConfig> startingItems = new List<ItemConfig>();

        [Header("Уровни")]
        public int maxLevel;
        public float damagePerLevel;
        public float cooldownPerLevel;
        public float artifactDamagePerLevel;
        public float artifactCooldownPerLevel;
    }
}
