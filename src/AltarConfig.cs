/*
 * The soul altar tree as data: nodes with an effect and a value, linked to their neighbours, plus
 * a price that grows with each node bought. rootId names the starting node, and lookups go by id.
 */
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
        DashCooldown,
        DashDistance,
        PickupRadius,
    }

    [Serializable]
    public class AltarNode
    {
        public string id;
        public AltarEffect effect;
        public float value;
        [Tooltip("Соседние узлы (связь в обе стороны)")]
        public List<string> links = new List<string>();
    }

    // Алтарь душ: древо странника.
    [CreateAssetMenu(menuName = "Teeth/Altar Config")]
    public class AltarConfig : ScriptableObject
    {
        public string rootId;
        public List<AltarNode> nodes = new List<AltarNode>();
        [Tooltip("Цена первого узла в душах и прибавка за каждый купленный")]
        public int baseCost;
        public int costStep;

        /// <summary>
        /// A null id returns null without searching; with duplicate ids, the first match wins.
        /// </summary>
        public AltarNode Node(string id) => id == null ? null : nodes.Find(n => n.id == id);

        /// <summary>
        /// A link is read both ways, so one listed on either node is enough; the node itself is
        /// left out.
        /// </summary>
        public List<AltarNode> Neighbours(AltarNode n) =>
            nodes.FindAll(o => o != n && (n.links.Contains(o.id) || o.links.Contains(n.id)));

        /// <summary>
        /// For example, with baseCost 10 and costStep 5, three bought nodes make the next cost 25;
        /// a negative count costs baseCost.
        /// </summary>
        public int CostAfter(int bought) => baseCost + costStep * Mathf.Max(0, bought);
    }
}
