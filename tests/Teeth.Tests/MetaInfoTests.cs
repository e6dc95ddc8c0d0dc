/*
 * Exercises the profile's long-lived side: lifetime kill and stat counters, the capped run
 * history, codex sections and discovery, and the localization table with its language switching
 * and UI pass. Each test starts from TestData.Fresh(), and several round-trip through Profile.Save
 * and Profile.Load, so a value only passes if it survives being stored. Language is static state,
 * so every test that changes it sets it back to "ru" in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teeth;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Teeth.Tests
{
    public class MetaInfoTests
    {
        static GameDatabase Db => GameDatabase.I;

        /// <summary>
        /// Crawler kills add up to 1 + 4 = 5 and brute adds 2, so Kills(null) gives the sum over
        /// all enemies, 7, while the never-killed flyer reads 0. Distance ends at 10 + 5 = 15
        /// because the negative step is ignored, an empty stat key stores nothing, and zero weapon
        /// kills leave the knife at 3.
        /// </summary>
        [Fact]
        public void LifetimeCountersGrowAndAreSaved()
        {
            TestData.Fresh();
            Profile.AddKill("crawler");
            Profile.AddKill("crawler", 4);
            Profile.AddKill("brute", 2);
            Profile.AddStat("distance", 10);
            Profile.AddStat("distance", 5);
            Profile.AddStat("distance", -3);   // totals never fall
            Profile.AddStat("", 5);
            Profile.RecordStat("kills", 40);
            Profile.RecordStat("kills", 25);   // a best, not a sum
            Profile.AddWeaponKills("knife", 3);
            Profile.AddWeaponKills("knife", 0);
            Profile.Save();
            Profile.Load();

            Assert.Equal(5, Profile.Kills(Db.Enemy("crawler")));
            Assert.Equal(7, Profile.Kills(null));
            Assert.Equal(0, Profile.Kills(Db.Enemy("flyer")));
            Assert.Equal(15, Profile.StatTotal("distance"));
            Assert.Equal(0, Profile.StatTotal(""));
            Assert.Equal(40, Profile.StatBest("kills"));
            Assert.Equal(3, Profile.WeaponKills(Db.Item("knife")));
            Assert.Equal(0, Profile.WeaponKills(null));
        }

        /// <summary>
        /// Twenty-seven records go in with kills equal to their index and times a minute apart;
        /// only 25 remain, newest first, so index 0 holds kills 27 and index 24 holds kills 3. The
        /// null record adds nothing, and When turns the stored binary time back into the same
        /// DateTime.
        /// </summary>
        [Fact]
        public void RunHistoryKeepsThe25NewestFirst()
        {
            TestData.Fresh();
            var start = new DateTime(2026, 1, 1, 12, 0, 0);
            for (int i = 1; i <= 27; i++)
                RunHistory.Add(new RunRecord { kills = i, time = start.AddMinutes(i).ToBinary() });
            RunHistory.Add(null);
            Profile.Save();
            Profile.Load();

            var records = RunHistory.Records;
            Assert.Equal(RunHistory.MaxRecords, records.Count);
            Assert.Equal((27, 3), (records[0].kills, records[24].kills));
            Assert.Equal(start.AddMinutes(27), records[0].When);
        }

        /// <summary>
        /// Section titles must come in this fixed order, and the numbers the codex quotes are
        /// checked against live data: a fresh profile's next backpack cell costs 20, and one more
        /// feed level lengthens the start time by exactly one second.
        /// </summary>
        [Fact]
        public void CodexSectionsTellTheDatasNumbers()
        {
            TestData.Fresh();
            var titles = CodexMechanics.Sections.ConvertAll(s => s.title);
            Assert.Equal(new[] { "Забег", "Рюкзак и предметы", "Хаб", "Бездна", "Стихии и эффекты" }, titles.ToArray());

            // Archetypes for 1500 gold and 1500 souls, talents from levels 1, 3 and 5, cells for 20, 40, 60…,
            // +1 s per feed level.
            Assert.All(Db.archetypes, a => Assert.Equal((1500, 1500, "1,1,3,3,5,5"),
                (a.goldPrice, a.soulPrice, string.Join(",", a.talents.ConvertAll(t => t.Level)))));
            Assert.Equal(20, Backpack.NextCellPrice());
            float before = Profile.StartTime();
            Profile.Data.feedLevels++;
            Assert.Equal(before + 1f, Profile.StartTime());
        }

        /// <summary>
        /// Items count as discovered once held: the starting knife is known, the arrow stays known
        /// after it is added and removed, and null never is. Enemies become known through a kill or
        /// an id put straight into revealedEnemies.
        /// </summary>
        [Fact]
        public void CodexDiscoversHeldItemsAndMetEnemies()
        {
            TestData.Fresh();
            Assert.True(Profile.IsDiscovered(Db.Item("knife")));
            Assert.False(Profile.IsDiscovered(Db.Item("arrow")));
            Assert.False(Profile.IsDiscovered((ItemConfig)null));
            Profile.RemoveItem(Profile.AddItem("arrow", 1));
            Assert.True(Profile.IsDiscovered(Db.Item("arrow")));

            Assert.False(Profile.IsDiscovered(Db.Enemy("crawler")));
            Profile.AddKill("crawler");
            Assert.True(Profile.IsDiscovered(Db.Enemy("crawler")));
            Profile.Data.revealedEnemies.Add("flyer");
            Assert.True(Profile.IsDiscovered(Db.Enemy("flyer")));

            Profile.DiscoverAll();
            // DiscoverAll writes to the slot itself, since PeekSlot(1) sees every item and enemy
            // without a Save call.
            var saved = Profile.PeekSlot(1);
            Assert.Equal(Db.items.Count, saved.discoveredItems.Count);
            Assert.Equal(Db.enemies.Count, saved.revealedEnemies.Count);
        }

        /// <summary>
        /// Walks up from the test output folder until a parent holds
        /// src/Resources/Localization/strings.tsv, so the test reads the repository's table
        /// wherever the build lands.
        /// </summary>
        static string TablePath()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Resources", "Localization", "strings.tsv")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src", "Resources", "Localization", "strings.tsv");
        }

        /// <summary>
        /// Switching language updates Loc.Lang and the stored setting and raises Changed once. The
        /// header fixes the column order; every row with a filled English cell must translate its
        /// first-column key to that cell. An unknown key comes back unchanged, F translates before
        /// formatting, and an unknown code falls back to Russian.
        /// </summary>
        [Fact]
        public void LocReadsTheTableAndFallsBackToRussian()
        {
            TestData.Fresh();
            int changed = 0;
            Action count = () => changed++;
            Loc.Changed += count;
            try
            {
                Loc.SetLanguage("en");
                Assert.Equal(("en", "en"), (Loc.Lang, GameSettings.Language));
                Assert.Equal(1, changed);
                string[] rows = File.ReadAllLines(TablePath());
                Assert.Equal("ru\ten\tes\tde\tzh", rows[0]);
                for (int i = 1; i < rows.Length; i++)
                {
                    string[] f = rows[i].Split('\t');
                    if (f.Length > 1 && f[1].Length > 0) Assert.Equal(f[1], Loc.T(f[0]));
                }
                Assert.Equal("Gold: 5", Loc.F("Золото: {0}", 5));
                Assert.Equal("Строки нет в таблице", Loc.T("Строки нет в таблице"));

                Loc.SetLanguage("xx");
                Assert.True(Loc.IsRussian);
            }
            finally
            {
                Loc.Changed -= count;
                Loc.SetLanguage("ru");
            }
        }

        [Fact]
        public void EveryLanguageTranslatesNamesAndTheCodex()
        {
            TestData.Fresh();
            ItemConfig knife = Db.Item("knife");
            string title = CodexMechanics.Sections[0].entries[0].title;
            try
            {
                foreach (var (id, name, codex) in new[] { ("es", "Cuchillo", "Anillo de dientes"), ("de", "Messer", "Zahnring"), ("zh", "飞刀", "齿环") })
                {
                    Loc.SetLanguage(id);
                    Assert.Equal((name, codex), (knife.Name, Loc.T(title)));
                }
            }
            finally { Loc.SetLanguage("ru"); }
        }

        /// <summary>
        /// Apply walks the whole tree, including the button nested in box, and rewrites text and
        /// tooltip. Going en, es, en still yields English, so each element is translated from its
        /// first-seen Russian text rather than what it shows now.
        /// </summary>
        [Fact]
        public void ApplyTranslatesTextsAndTooltipsFromTheOriginal()
        {
            TestData.Fresh();
            var root = new VisualElement();
            var label = new Label("Нож");
            var box = new VisualElement { tooltip = "Стрелы" };
            var button = new Button { text = "Кастет", tooltip = "Нож" };
            var other = new Label("Строки нет в таблице");
            root.Add(label);
            root.Add(box);
            box.Add(button);
            root.Add(other);
            try
            {
                Loc.SetLanguage("en");
                Loc.Apply(root);
                Assert.Equal(("Knife", "Knuckles", "Knife", "Arrows"), (label.text, button.text, button.tooltip, box.tooltip));
                Assert.Equal("Строки нет в таблице", other.text);

                Loc.SetLanguage("es");
                Loc.Apply(root);
                Assert.Equal(("Cuchillo", "Puño americano", "Cuchillo", "Flechas"), (label.text, button.text, button.tooltip, box.tooltip));

                Loc.SetLanguage("en");
                Loc.Apply(root);
                Assert.Equal(("Knife", "Arrows"), (label.text, box.tooltip));
            }
            finally { Loc.SetLanguage("ru"); }
        }
    }
}
