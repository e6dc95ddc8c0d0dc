using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public enum CellEnchant { None, Awareness }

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

        public int Level => throw new NotImplementedException();
        public bool Soon => throw new NotImplementedException();
    }

    // Архетип: форма рюкзака, зачарованные клетки, пассивы и таланты.
    [CreateAssetMenu(menuName = "Teeth/Archetype Config")]
    public class ArchetypeConfig : ScriptableObject
    {
        public string id;
        [Tooltip("Строки раскладки рюкзака сверху вниз")]
        public string[] layout;
        public List<ItemConfig> starterWeapons = new List<ItemConfig>();
        public List<ArchetypePassiveDef> passives = new List<ArchetypePassiveDef>();
        public List<ArchetypeTalentDef> talents = new List<ArchetypeTalentDef>();

        [Header("Открытие")]
        public int goldPrice;
        public int soulPrice;
        [Tooltip("Открывается достижением с этим id, а не покупкой")]
        public string unlockAchievement;
        public bool comingSoon;

        public bool InFirstPick => throw new NotImplementedException();

        public bool HasCell(int x, int y) { throw new NotImplementedException(); }
        public bool StartsOpen(int x, int y) { throw new NotImplementedException(); }
        public bool IsEnchanted(int x, int y) { throw new NotImplementedException(); }
        public CellEnchant EnchantAtLevel(int level) { throw new NotImplementedException(); }
        public string EnchantNameAtLevel(int level) { throw new NotImplementedException(); }
    }
}
