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

        // A counter that adds up over the run.
        public void Add(string key, int amount)
        {
            stats[key] = Get(key) + amount;
        }

        // A record: only the highest value of the run is kept.
        public void Best(string key, int value)
        {
            int best;
            if (!bests.TryGetValue(key, out best) || value > best) { bests[key] = value; }
        }

        public int Get(string key)
        {
            int value;
            stats.TryGetValue(key, out value);
            return value;
        }
    }
}
