using System;
using System.Collections.Generic;

namespace Teeth
{
    // What a run has earned so far, and its counters for the profile.
    public class RunLoot
    {
        public int souls;
        public int gold;
        public int greatSouls;
        public float soulRemainder;
        public float goldRemainder;
        public readonly List<LootItem> chestItems = new List<LootItem>();
        public readonly Dictionary<string, int> kills = new Dictionary<string, int>();
        public readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        public readonly Dictionary<string, int> bests = new Dictionary<string, int>();
        public int shrineBonuses;
        public int elementStacks;
        public int remainsBroken;
        public int minionKills;
        public float distance;

        public void Add(string key, int amount) => throw new NotImplementedException();
        public void Best(string key, int value) => throw new NotImplementedException();
        public int Get(string key) => throw new NotImplementedException();
    }
}
