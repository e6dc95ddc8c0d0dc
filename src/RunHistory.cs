/*
 * Keeps a summary of each finished run in plain serializable fields, plus a capped list of those
 * summaries. RunRecord stores the outcome as an int, the time as a long and the vows as one
 * comma-separated string. Its read-only properties turn these back into a RunOutcome, a DateTime,
 * m:ss text and VowConfig objects from GameDatabase. RunHistory.Add puts each new record at the
 * front of the runHistory list in Profile.Data and cuts the list back to MaxRecords, so index 0 is
 * always the latest run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>The record of finished runs: per-item stats,
    /// the chest's contents, and the capped newest-first history list.</summary>
    [Serializable]
    public class RunRecordStat
    {
        public string id;
        public string name;
        public int level;
        public bool artifact;
        public float damage;
        public int kills;
        public float seconds;
    }

    [Serializable]
    public class RunRecordItem
    {
        public string id;
        public int level;
    }

    [Serializable]
    public class RunRecord
    {
        public const string ModeAbyss = "abyss";
        public const string ModeChallenge = "challenge";
        public const string ModeEndless = "endless";

        public long time;               // DateTime.ToBinary value
        public int outcome;             // RunOutcome as stored
        public float seconds;
        public string archetype;
        public int archetypeLevel;
        public string mode;
        public string challenge;
        public bool challengeDone;
        public string tier;
        public int oaths;
        public string vows;             // comma-separated vow ids
        public string boss;
        public int bosses;
        public int kills;
        public int elites;
        public int heartsLost;
        public int souls;
        public int gold;
        public int greatSouls;
        public int score;
        public bool finalVictory;
        public string build;
        public List<RunRecordStat> stats = new List<RunRecordStat>();
        public List<RunRecordItem> chestItems = new List<RunRecordItem>();

        public RunOutcome Outcome => (RunOutcome)outcome;
        /// <summary>
        /// Only BossKilled counts here; the separately stored finalVictory flag is not consulted.
        /// </summary>
        public bool Victory => Outcome == RunOutcome.BossKilled;
        /// <summary>
        /// FromBinary undoes the ToBinary value held in time, including whether it was local or
        /// UTC.
        /// </summary>
        public DateTime When => DateTime.FromBinary(time);

        /// <summary>Run length as m:ss.</summary>
        public string TimeText =>
            string.Format("{0}:{1:00}", Mathf.FloorToInt(seconds) / 60, Mathf.FloorToInt(seconds) % 60);

        /// <summary>The run's vows resolved against the database; unknown ids are skipped.</summary>
        public List<VowConfig> VowList
        {
            get
            {
                var list = new List<VowConfig>();
                // A missing or empty string yields an empty list, never null.
                if (string.IsNullOrEmpty(vows)) return list;
                // Pieces are not trimmed, so "a, b" looks up " b"; any piece that gets no config
                // back is dropped.
                foreach (string vowId in vows.Split(','))
                {
                    VowConfig vow = GameDatabase.I.Vow(vowId);
                    if (vow != null) list.Add(vow);
                }
                return list;
            }
        }
    }

    public static class RunHistory
    {
        public const int MaxRecords = 25;

        /// <summary>
        /// This is the live list inside the profile data, not a copy, so Add edits the saved state
        /// in place.
        /// </summary>
        public static List<RunRecord> Records => Profile.Data.runHistory;

        /// <summary>Adds a record at the front and trims the list to MaxRecords.</summary>
        public static void Add(RunRecord record)
        {
            if (record == null) return;
            List<RunRecord> records = Records;
            records.Insert(0, record);
            // With 25 records stored, inserting a 26th makes Count 26, and RemoveRange(25, 1)
            // drops the oldest record from the end.
            if (records.Count > MaxRecords)
                records.RemoveRange(MaxRecords, records.Count - MaxRecords);
        }
    }
}
