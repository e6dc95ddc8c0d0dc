using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    public enum AltarEffect
    {
        WeaponDamage,
        ElementDamage,
        AttackSpeed,
        ArtifactCooldown,
        MaxHearts,
        DashCharges,
        StartTime,
        TimeOnKill,
        TimeTrickle,
        SoulGain,
        GoldGain,
        ShopDiscount,
        SellBonus,
        ShopReroll,
        FreeRerolls,
        ShopLock,
    }

    [Serializable]
    public class AltarNode
    {
        public string id;
        public AltarEffect effect;
        public float value;
    }

    // Алтарь душ: древо странника.
    [CreateAssetMenu(menuName = "Teeth/Altar Config")]
    public class AltarConfig : ScriptableObject
    {
        public string rootId;
        public List<AltarNode> nodes = new List<AltarNode>();

        public AltarNode Node(string id) { throw new NotImplementedException(); }
        public List<AltarNode> Neighbours(AltarNode n) { throw new NotImplementedException(); }
        public int CostAfter(int bought) { throw new NotImplementedException(); }
    }
}
