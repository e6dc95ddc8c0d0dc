using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // One hit on an enemy: how much, from where, from which weapon, and what kind.
    public class DamageInfo
    {
        public float amount;
        public int source;
        public ItemConfig artifact;
        public Vector2 from;
        public bool crit;
        public bool burn;
        public bool lightning;
        public bool minion;
        public bool evilEye;
        public List<(ItemConfig, float)> bonuses; // extra damage credited to other items
    }
}
