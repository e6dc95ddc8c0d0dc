/*
 * An archetype as data: a backpack layout grid of characters, enchanted cells whose effect works
 * only from archetype level 3, starter weapons, passives and talents, and an unlock price or
 * achievement. The cell queries all read the layout through Cell, so they share its rule for
 * out-of-range cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public enum CellEnchant { None, Superiority, Awareness, Resonance }

    public enum ArchetypePassive { None }

    public enum ArchetypeTalent { None }

    [Serializable]
    public class ArchetypePassiveDef
    {
        public ArchetypePassive effect;
        [Tooltip("Уровень архетипа, с которого пассив работает")]
        public int level;
        public float value;
        public float value2;
    }

    [Serializable]
    public class ArchetypeTalentDef
    {
        public string id;
        public ArchetypeTalent effect;
        public int cost;
        [Tooltip("Ряд таланта: 0, 1, 2 — открывается на 1, 3, 5 уровне архетипа")]
        public int row;

        /// <summary>
        /// Rows 0, 1 and 2 map to levels 1, 3 and 5.
        /// </summary>
        public int Level => 1 + 2 * row;
        // A talent without an effect is not designed yet.
        public bool Soon => effect == ArchetypeTalent.None;
    }

    // Архетип: форма рюкзака, зачарованные клетки, пассивы и таланты.
    [CreateAssetMenu(menuName = "Teeth/Archetype Config")]
    public class ArchetypeConfig : ScriptableObject
    {
        public string id;
        [Tooltip("Строки раскладки рюкзака сверху вниз: '.' — нет клетки, '#' — клетка, 'O' — открыта на старте, 'e' — зачарована, 'E' — зачарована и открыта")]
        public string[] layout;
        [Tooltip("Заговор зачарованных клеток и его имя; действует с EnchantLevel")]
        public CellEnchant enchant;
        public string enchantName;
        public List<ItemConfig> starterWeapons = new List<ItemConfig>();
        public List<ArchetypePassiveDef> passives = new List<ArchetypePassiveDef>();
        public List<ArchetypeTalentDef> talents = new List<ArchetypeTalentDef>();

        [Header("Открытие")]
        public int goldPrice;
        public int soulPrice;
        [Tooltip("Открывается достижением с этим id, а не покупкой")]
        public string unlockAchievement;
        public bool comingSoon;

        /// <summary>Уровень архетипа, с которого работают зачарованные клетки</summary>
        public const int EnchantLevel = 3;

        // The free first pick hands out one of the starter weapons.
        public bool InFirstPick => starterWeapons.Count > 0;

        /// <summary>
        /// A null layout or any out-of-range coordinate reads as '.', no cell, so callers may probe
        /// past the edges; rows may also differ in length.
        /// </summary>
        private char Cell(int x, int y) =>
            layout != null && y >= 0 && y < layout.Length && x >= 0 && x < layout[y].Length ? layout[y][x] : '.';

        public bool HasCell(int x, int y) => Cell(x, y) != '.';
        /// <summary>
        /// 'E' counts as both open and enchanted.
        /// </summary>
        public bool StartsOpen(int x, int y) => Cell(x, y) == 'O' || Cell(x, y) == 'E';
        public bool IsEnchanted(int x, int y) => Cell(x, y) == 'e' || Cell(x, y) == 'E';
        /// <summary>
        /// Below level 3 this is None, whatever enchant is set.
        /// </summary>
        public CellEnchant EnchantAtLevel(int level) => level >= EnchantLevel ? enchant : CellEnchant.None;
        /// <summary>
        /// This is an empty string whenever no enchant applies, including when the enchant field is
        /// None.
        /// </summary>
        public string EnchantNameAtLevel(int level) => EnchantAtLevel(level) == CellEnchant.None ? "" : Loc.T(enchantName);
    }
}
