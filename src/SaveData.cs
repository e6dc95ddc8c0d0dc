/*
 * Defines the shape of the saved meta-progress, rooted in SaveData. SaveData holds lists of the
 * smaller records: difficulty progress, owned ItemData with a uid counter, shop offers, per-hero
 * progress, build presets and run history. Every class is [Serializable] with public fields, and
 * list fields start as empty lists, so a new SaveData has no null collections. KillCounter doubles
 * as a general string-to-count pair for enemy kills, weapon kills, and stat totals and bests.
 * Several ints default to -1 instead of 0, so an untouched value differs from a real zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>The persisted meta-progress shape: difficulty and shop progress,
    /// items, per-hero progress, presets, records, and history.</summary>
    [Serializable]
    public class DifficultyProgress
    {
        public string id;
        public bool unlocked;
        public bool bossDefeated;
        public int greatSouls;
        public int boughtSeconds;
    }

    /// <summary>
    /// The key sits in enemyId even when the list counts weapons or stats, as in weaponKills,
    /// statTotals and statBests.
    /// </summary>
    [Serializable]
    public class KillCounter { public string enemyId; public int count; }

    /// <summary>
    /// A default or negative level reads as 1 through Level, so 0 gives 1, while the raw level
    /// field keeps what was saved.
    /// </summary>
    [Serializable]
    public class ShopOffer { public string itemId; public int level; public bool sold; public bool locked;
        /// <summary>Level as saved, never below 1.</summary>
        public int Level => Math.Max(1, level); }

    /// <summary>A remembered placement of one item, by `uid`.</summary>
    [Serializable]
    public class ItemPlacement { public int uid; public int x, y, rot; }

    /// <summary>One item inside a saved build preset.</summary>
    [Serializable]
    public class PresetItem
    {
        /// <summary>
        /// These are the same identity, placement and level fields as ItemData, with level also
        /// defaulting to 1, but without the grid flag or the config lookup.
        /// </summary>
        public int uid;
        public string id;
        public int x, y, rot;
        public int level = 1;
    }

    /// <summary>A named saved build, tied to an archetype.</summary>
    [Serializable]
    public class BuildPreset
    {
        public string archetype;
        public string name;
        public bool active;
        public List<PresetItem> items = new List<PresetItem>();
    }

    /// <summary>One hero's saved progress.</summary>
    [Serializable]
    public class ArchetypeProgress
    {
        public string id;
        public bool owned;
        public int xp;
        public int cellsBought;
        public int oathRecord;
        public List<int> openCells = new List<int>();
        public List<ItemPlacement> layout = new List<ItemPlacement>();
        public List<string> talents = new List<string>();
    }

    [Serializable]
    public class SaveData
    {
        // --- Core economy and equipment ---
        public int version = 1;
        public int souls;
        public int gold;
        public string selectedDifficulty;
        public List<DifficultyProgress> difficulties = new List<DifficultyProgress>();
        public List<ItemData> items = new List<ItemData>();
        public int nextUid = 1;
        public int cellsBought;
        public List<int> openCells = new List<int>();
        public List<string> treeNodes = new List<string>();
        public List<string> altarNodes = new List<string>();
        public List<ShopOffer> shop = new List<ShopOffer>();
        public int shopPurchases;
        public List<KillCounter> kills = new List<KillCounter>();
        public List<string> achievements = new List<string>();
        public List<string> claimedAchievements = new List<string>();
        public int remainsBroken;
        public int minionKills;
        public int soulsEarned;
        public int itemsGained;
        public List<string> discoveredItems = new List<string>();

        // --- Hub and tutorial ---
        public int hubVersion;
        public bool tutorialOff;
        public int shrineBonuses;
        public int elementStacks;
        public int feedVersion;
        public bool endlessUnlocked;
        public bool endlessSelected;
        public int endlessBestBosses;
        public int endlessBestSeconds;
        public int runsPlayed;
        public string challenge;
        public List<string> challengesDone = new List<string>();
        public int tutorialMark = 0;
        public bool mergeTaught;
        public bool archetypeTaught;
        public bool vowsTaught;
        public bool shrineTaught;
        public bool controlsTaught;
        public bool bloodAltarTaught;
        /// <summary>
        /// -1 keeps a fresh save apart from stage 0.
        /// </summary>
        public int tutorialStage = -1;
        public int hubWeather;
        public int hubWeatherRun;
        public string playerName;
        public List<string> hubOpened = new List<string>();
        public List<string> revealedEnemies = new List<string>();
        /// <summary>
        /// -1 keeps a fresh save apart from an index of 0.
        /// </summary>
        public int lastPhrase = -1;

        // --- Shop economy ---
        public int rerollStreak;
        public int rerollBaseGold;
        public int freeRerollsUsed;
        /// <summary>
        /// -1 on a fresh save keeps it apart from a recorded spend of 0.
        /// </summary>
        public int pitGreatSpent = -1;
        public int pitVersion;
        public List<KillCounter> weaponKills = new List<KillCounter>();

        // --- Records and heroes ---
        public List<KillCounter> statTotals = new List<KillCounter>();
        public List<KillCounter> statBests = new List<KillCounter>();
        public List<ArchetypeProgress> archetypes = new List<ArchetypeProgress>();
        public List<string> vows = new List<string>();
        public List<BuildPreset> presets = new List<BuildPreset>();
        /// <summary>
        /// RunHistory.Records hands out this list, and RunHistory.Add keeps it newest-first and at
        /// most 25 long.
        /// </summary>
        public List<RunRecord> runHistory = new List<RunRecord>();
        public string archetype;
        public int greatSouls;
        public int feedLevels;
        public bool vowsUnlocked;
        public int vowsVersion;
        public int offering;

        // --- Layout versions ---
        public const int Current = 2;
        public const int LayoutVersion = 2;
        public int layoutVersion;
        public int gridWidth;
    }
}
