/*
 * Holds the outcome of one run as plain public fields with no logic of its own. The two lists
 * start empty, so a new instance can be appended to without null checks.
 */
using System.Collections.Generic;

namespace Teeth
{
    /// <summary>Итог прогона</summary>
    public class RunResult
    {
        public RunOutcome outcome;
        public float runTime;
        public string phrase;
        public RunLoot loot;
        public int oaths;
        public int score;
        public int overflowGold;
        public List<string> overflowSold = new List<string>();
        public bool firstVictory;
        public bool endlessOpened;
        public bool finalVictory;
        public bool abandoned;
        public bool returnTip;
        public bool endless;
        public int endlessBosses;
        public int endlessSeconds;
        public bool endlessRecord;
        public ChallengeConfig challenge;
        public bool challengeCompleted;
        public bool challengeFirst;
        public EndlessEntry entry;
        public ArchetypeConfig archetype;
        public int archetypeXp;
        public int archetypeLevelBefore;
        public int archetypeLevelAfter;
        public List<WeaponStat> weapons = new List<WeaponStat>();
        public List<AchievementConfig> achievements = new List<AchievementConfig>();
        /// <summary>
        /// Starts at -1 rather than 0, unlike the other integer fields.
        /// </summary>
        public int newOathCap = -1;
    }
}
