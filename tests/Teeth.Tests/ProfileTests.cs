/*
 * Checks how save slots are opened, deleted and chosen, how a legacy single-file save moves into
 * slot 1, how Profile.Load validates and migrates older saves, and how build strings are written,
 * parsed and played in a sandbox. Migration tests go through the Load helper, which writes a save
 * already at every current version mark, lets the test roll a mark back, and reloads it, so the
 * other migrations find nothing to do. Slot files live in the directory TestData.Fresh() returns,
 * where slot 1 already holds a new game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teeth;
using UnityEngine;
using Xunit;

namespace Teeth.Tests
{
    public class ProfileTests
    {
        static GameDatabase Db => GameDatabase.I;

        // Loads a version-2 save whose migrations have all run, after `change` turns back the ones checked.
        static SaveData Load(Action<SaveData> change)
        {
            // These are the values a current save carries: version 2, feedVersion 1, pitVersion 2,
            // layoutVersion 2, six grid columns and tutorial stage 7, so an empty change loads
            // without any migration, as the hub test's last assert shows.
            var s = new SaveData { version = 2, feedVersion = 1, hubVersion = 1, vowsVersion = 1, pitVersion = 2,
                layoutVersion = 2, gridWidth = 6, pitGreatSpent = 0, tutorialStage = 7 };
            change(s);
            File.WriteAllText(Profile.SavePath, JsonUtility.ToJson(s));
            Profile.Load();
            return Profile.Data;
        }

        /// <summary>
        /// onGrid defaults to true so that validation has a placement to check.
        /// </summary>
        static ItemData Item(int uid, string id, int x, int y, bool onGrid = true)
        {
            return new ItemData { uid = uid, id = id, x = x, y = y, onGrid = onGrid };
        }

        /// <summary>
        /// A new game is version 2 at tutorial stage 0 with cells 7 to 10 and 13 to 16 open; with
        /// six columns an index is y * 6 + x, so these are columns 1 to 4 of rows 1 and 2. The
        /// build string lists id:level@x,y,rotation per grid item, here knife at (1,1) and knuckles
        /// at (2,1).
        /// </summary>
        [Fact]
        public void OpenSlotStartsANewGameInEachEmptySlot()
        {
            TestData.Fresh();
            Assert.Equal((2, 0), (Profile.Data.version, Profile.Data.tutorialStage));
            Assert.Equal(new List<int> { 7, 8, 9, 10, 13, 14, 15, 16 }, Profile.Data.openCells);
            Assert.Equal("knife:1@1,1,0;knuckles:1@2,1,0", Profile.BuildString());
            Profile.Data.gold = 40;
            Profile.Save();

            // Opening an empty slot starts a new game there and leaves slot 1's stored gold alone.
            // PeekSlot reads a slot without loading it and returns null for a missing or
            // unparsable file; opening such a file also starts a new game.
            Profile.OpenSlot(2);
            Assert.Equal(2, Profile.Slot);
            Assert.True(Profile.SlotExists(2));
            Assert.Equal(0, Profile.Data.gold);
            Assert.Equal(40, Profile.PeekSlot(1).gold);
            Assert.Null(Profile.PeekSlot(3));
            File.WriteAllText(Profile.SlotPath(3), "{ broken");
            Assert.Null(Profile.PeekSlot(3));
            Profile.OpenSlot(3);   // unreadable: a new game
            Assert.Equal(2, Profile.Data.items.Count);

            Profile.OpenSlot(1);
            Assert.Equal(40, Profile.Data.gold);
        }

        /// <summary>
        /// LastSlot follows the slot last opened and saved until that slot is deleted, then falls
        /// back to the slot file with the newest write time, and to 0 when no slot file is left.
        /// OpenSlot(3) must have written slot 3's file, or setting its write time would throw.
        /// </summary>
        [Fact]
        public void DeleteSlotAndTheLastSlot()
        {
            TestData.Fresh();
            Profile.OpenSlot(3);
            Profile.OpenSlot(2);
            Profile.Data.gold = 40;
            Profile.Save();
            Assert.Equal(2, Profile.LastSlot);
            Profile.DeleteSlot(2);
            // The loaded profile is dropped; its new game stays in memory until saved.
            Assert.Equal(0, Profile.Data.gold);
            Assert.False(Profile.SlotExists(2));
            // The remembered slot is gone: the newest file wins.
            File.SetLastWriteTime(Profile.SlotPath(1), DateTime.Now.AddHours(1));
            Assert.Equal(1, Profile.LastSlot);
            File.SetLastWriteTime(Profile.SlotPath(3), DateTime.Now.AddHours(2));
            Assert.Equal(3, Profile.LastSlot);
            Profile.DeleteSlot(1);
            Profile.DeleteSlot(3);
            Assert.Equal(0, Profile.LastSlot);
        }

        /// <summary>
        /// The legacy teeth_save.json is only moved while slot 1 has no file: with the fresh slot 1
        /// present it stays put, and once slot 1 is deleted the next look at slot 1 finds the
        /// legacy data there and the old file gone.
        /// </summary>
        [Fact]
        public void LegacySaveMovesToAnEmptySlotOne()
        {
            string dir = TestData.Fresh();
            string legacy = Path.Combine(dir, "teeth_save.json");
            File.WriteAllText(legacy, JsonUtility.ToJson(new SaveData { version = 2, gold = 77 }));
            // Slot 1 exists: the old file stays where it is.
            Assert.True(Profile.SlotExists(1));
            Assert.True(File.Exists(legacy));
            Assert.Equal(0, Profile.PeekSlot(1).gold);

            Profile.DeleteSlot(1);
            Assert.Equal(77, Profile.PeekSlot(1).gold);
            Assert.False(File.Exists(legacy));
            Profile.OpenSlot(1);
            Assert.Equal(77, Profile.Data.gold);
        }

        /// <summary>
        /// A save below version 2 is dropped for a new game. Otherwise the knife at (1,1) on open
        /// cells stays, the overlapping knuckles and the knife on closed cell 0 go off the grid,
        /// the unknown item is removed, and unknown ids are stripped from tree, altar, vow and shop
        /// lists.
        /// </summary>
        [Fact]
        public void ValidateDropsUnknownIdsAndClearsTheGrid()
        {
            TestData.Fresh();
            Assert.Equal(0, Load(s => { s.version = 1; s.gold = 50; }).gold);   // outdated: a new game
            var d = Load(s =>
            {
                s.openCells.AddRange(new[] { 7, 8, 13, 14 });
                s.items.Add(Item(1, "knife", 1, 1));
                s.items.Add(Item(2, "knuckles", 1, 1));   // overlaps the knife
                s.items.Add(Item(3, "knife", 0, 0));      // closed cells
                s.items.Add(Item(4, "ghost", 0, 0, false));
                s.treeNodes.AddRange(new[] { "soul_gain", "ghost" });
                s.altarNodes.AddRange(new[] { "might", "ghost" });
                s.vows.AddRange(new[] { "night", "ghost" });
                s.shop.Add(new ShopOffer { itemId = "knife", locked = true });
                s.shop.Add(new ShopOffer { itemId = "ghost" });
            });

            Assert.Equal(new[] { true, false, false }, d.items.ConvertAll(i => i.onGrid).ToArray());
            Assert.Equal(("soul_gain", "might", "night"), (string.Join(",", d.treeNodes), string.Join(",", d.altarNodes),
                string.Join(",", d.vows)));
            // Without the altar's lock node no offer stays locked.
            Assert.Equal((1, false), (d.shop.Count, d.shop[0].locked));

            // A profile without items gets the starting items again, and an empty shop is restocked.
            d = Load(s => { });
            Assert.Equal(new[] { "knife", "knuckles" }, d.items.ConvertAll(i => i.id).ToArray());
            Assert.Equal(Db.shop.offerCount, d.shop.Count);
        }

        [Fact]
        public void FeedMigrationKeepsCappedLevelsAndRefundsTheRest()
        {
            TestData.Fresh();
            var d = Load(s =>
            {
                s.feedVersion = 0;
                s.difficulties.Add(new DifficultyProgress { id = "wrath_0", boughtSeconds = 5, greatSouls = 1 });
                s.difficulties.Add(new DifficultyProgress { id = "wrath_3", boughtSeconds = 2 });
            });
            // 5 bought seconds cost 15; 3 levels stay (worth 6): 9 refunded.
            Assert.Equal((3, 10), (d.difficulties[0].boughtSeconds, d.difficulties[0].greatSouls));
            // wrath_3's 2 seconds are within the limit, so nothing is refunded there, while
            // wrath_0's refund of 9 lands on its own 1 great soul, making 10.
            Assert.Equal((2, 0), (d.difficulties[1].boughtSeconds, d.difficulties[1].greatSouls));
        }

        /// <summary>
        /// At hubVersion 0 the hub places are opened from the old progress: stage 4 with runs
        /// played and a stored run record opens merchant, altar and history. A stage of -1 becomes
        /// 7 and opens merchant, altar, pit and codex, with no history when no run record is
        /// stored.
        /// </summary>
        [Fact]
        public void HubPlacesOpenByTheOldTutorialStageOnce()
        {
            TestData.Fresh();
            var d = Load(s => { s.hubVersion = 0; s.tutorialStage = 4; s.runsPlayed = 10; s.runHistory.Add(new RunRecord()); });
            Assert.Equal(new List<string> { "merchant", "altar", "history" }, d.hubOpened);
            // A stage not stored: the tutorial counts as finished.
            d = Load(s => { s.hubVersion = 0; s.tutorialStage = -1; s.runsPlayed = 7; });
            Assert.Equal(7, d.tutorialStage);
            Assert.Equal(new List<string> { "merchant", "altar", "pit", "codex" }, d.hubOpened);
            Assert.Empty(Load(s => { }).hubOpened);
        }

        [Fact]
        public void LayoutMigrationMovesEachArchetypesCells()
        {
            TestData.Fresh();
            var mage = Db.Archetype("mage");
            var d = Load(s =>
            {
                s.layoutVersion = 0;
                s.archetype = "warrior";
                s.openCells.AddRange(new[] { 3, 7, 8, 13 });
                s.items.Add(Item(1, "knife", 1, 1));
                s.archetypes.Add(new ArchetypeProgress { id = "mage", cellsBought = 3, openCells = { 0 },
                    layout = { new ItemPlacement { uid = 1 } } });
                s.archetypes.Add(new ArchetypeProgress { id = "hunter", cellsBought = 1, openCells = { 7 } });
            });
            // Warrior: a row up, the top row gone; the knife follows.
            Assert.Equal(new List<int> { 1, 2, 7 }, d.openCells);
            Assert.Equal((true, 0), (d.items[0].onGrid, d.items[0].y));
            // Mage and hunter restart from their start cells; bought cells refunded (20+40+60 and 20).
            var mp = Archetypes.Progress(mage);
            Assert.Equal(Archetypes.StartCells(mage), mp.openCells);
            // The 140 gold is the mage's three cells, 20 + 40 + 60 = 120, plus the hunter's one
            // cell at 20, and the mage's saved layout is emptied.
            Assert.Equal((0, 0, 140), (mp.cellsBought, mp.layout.Count, d.gold));
            Assert.Equal(Archetypes.StartCells(Db.Archetype("hunter")), Archetypes.Progress(Db.Archetype("hunter")).openCells);

            // Version 1: the hunter's layout moves one column right.
            d = Load(s =>
            {
                s.layoutVersion = 1;
                s.archetype = "hunter";
                s.openCells.AddRange(new[] { 7, 8, 9, 10, 13, 14, 15, 16 });
                s.items.Add(Item(1, "knife", 1, 1));
            });
            // One column right adds 1 to each index, so 7 to 10 and 13 to 16 become 8 to 11 and 14
            // to 17, and the knife's x goes from 1 to 2; this step refunds nothing.
            Assert.Equal(new List<int> { 8, 9, 10, 11, 14, 15, 16, 17 }, d.openCells);
            Assert.Equal((true, 2), (d.items[0].onGrid, d.items[0].x));
            Assert.Equal(0, d.gold);
        }

        /// <summary>
        /// With vowsVersion 0, great souls held per difficulty are gathered into the profile,
        /// including those on the unknown difficulty "gone": 1 + 4 + 3 + 1 = 9, and each difficulty
        /// is zeroed. Bought seconds of 2 and 1 end as feed level 2, a defeated boss unlocks the
        /// vows, and the current archetype, the mage, gets oath record 6.
        /// </summary>
        [Fact]
        public void VowMigrationGathersGreatSoulsAndSetsTheOathRecord()
        {
            TestData.Fresh();
            var d = Load(s =>
            {
                s.vowsVersion = 0;
                s.archetype = "mage";
                s.greatSouls = 1;
                s.difficulties.Add(new DifficultyProgress { id = "wrath_0", greatSouls = 4, boughtSeconds = 2, bossDefeated = true });
                s.difficulties.Add(new DifficultyProgress { id = "wrath_6", greatSouls = 3, boughtSeconds = 1, bossDefeated = true });
                s.difficulties.Add(new DifficultyProgress { id = "gone", greatSouls = 1, bossDefeated = true });
            });
            Assert.Equal((9, 2, true), (d.greatSouls, d.feedLevels, d.vowsUnlocked));
            Assert.All(d.difficulties, p => Assert.Equal(0, p.greatSouls));
            Assert.Equal(6, Profile.OathRecord(Db.Archetype("mage")));
            // No boss defeated: the vows stay closed.
            d = Load(s => { s.vowsVersion = 0; s.difficulties.Add(new DifficultyProgress { id = "wrath_0", greatSouls = 2 }); });
            // The souls are gathered anyway: none held plus 2 on wrath_0 gives 2.
            Assert.Equal((2, false), (d.greatSouls, d.vowsUnlocked));
        }

        [Fact]
        public void PitMigrationRefundsFeedAndRescalesTheOffering()
        {
            TestData.Fresh();
            var d = Load(s => { s.pitVersion = 0; s.feedLevels = 5; s.greatSouls = 1; s.offering = 150; });
            // Levels 4 and 5 (4 + 5 great souls) are refunded; the offering is clamped.
            Assert.Equal((3, 10, 100), (d.feedLevels, d.greatSouls, d.offering));

            // At pitVersion 1 the offering is rescaled, 253 becoming 26, and a pitGreatSpent of -1
            // is replaced by an estimate to which the unknown node ghost adds nothing.
            d = Load(s =>
            {
                s.pitVersion = 1;
                s.offering = 253;
                s.feedLevels = 2;
                s.pitGreatSpent = -1;
                s.treeNodes.AddRange(new[] { "soul_gain", "gold_gain", "ghost" });
            });
            Assert.Equal(26, d.offering);
            // Estimated pit spending: feed 1+2, the offering, nodes 3+6.
            Assert.Equal(3 + 26 + 9, d.pitGreatSpent);
        }

        [Fact]
        public void GridWidthChangeKeepsRowsAndColumns()
        {
            TestData.Fresh();
            // Going from 4 to 6 columns keeps each cell's row and column: index i becomes (i / 4)
            // * 6 + i % 4, so 5 goes to 7 and 7 to 9, and archetype progress cells are converted
            // the same way.
            var d = Load(s =>
            {
                s.gridWidth = 4;
                s.openCells.AddRange(new[] { 5, 7, 20 });
                s.archetypes.Add(new ArchetypeProgress { id = "hunter", openCells = { 5 } });
            });
            // (1,1) and (3,1) in 4 columns; row 5 lies below every grid.
            Assert.Equal(new List<int> { 7, 9 }, d.openCells);
            Assert.Equal(new List<int> { 7 }, d.archetypes[0].openCells);
            Assert.Equal(6, d.gridWidth);

            d = Load(s => { s.gridWidth = 0; s.openCells.Add(5); });   // not stored: read as 6 columns
            Assert.Equal(new List<int> { 5 }, d.openCells);
            Assert.Equal(6, d.gridWidth);
        }

        /// <summary>
        /// ResetAll replaces both memory and slot 1's file with a new game, so PeekSlot sees no
        /// gold and the two starting items.
        /// </summary>
        [Fact]
        public void ResetAllSavesANewGame()
        {
            TestData.Fresh();
            Profile.Data.gold = 500;
            Profile.Data.treeNodes.Add("soul_gain");
            Profile.Save();
            Profile.ResetAll();
            Assert.Equal((0, 0), (Profile.Data.gold, Profile.Data.treeNodes.Count));
            Assert.Equal((0, 2), (Profile.PeekSlot(1).gold, Profile.PeekSlot(1).items.Count));
        }

        /// <summary>
        /// Archetype and level lead the string as !warrior:3; an item then appears only when wholly
        /// on open grid cells, so the stored arrow and the knife hanging over a closed cell are
        /// both left out.
        /// </summary>
        [Fact]
        public void BuildStringHoldsTheArchetypeAndWorkingGridItems()
        {
            TestData.Fresh();
            var warrior = Db.Archetype("warrior");
            Assert.True(Archetypes.Select(warrior, Db.Item("lance")));
            Archetypes.AddXp(2000);
            var broken = Profile.AddItem("knife", 2);
            broken.onGrid = true;   // partly on a closed cell
            broken.x = 0;
            broken.y = 1;
            Profile.AddItem("arrow", 1);   // in storage
            string build = Profile.BuildString();
            Assert.Equal("!warrior:3;lance:1@1,1,0", build);

            // ParseBuild takes the ! part as the archetype rather than an item and returns lance
            // alone, placed on the grid.
            var items = Profile.ParseBuild(build);
            Assert.Single(items);
            Assert.Equal(("lance", 1, 1, 1, true), (items[0].id, items[0].level, items[0].x, items[0].y, items[0].onGrid));
        }

        /// <summary>
        /// Parts are split on ';': the ! header is not an item, ghost has no config, and arrow@3
        /// lacks the colon, so all three are skipped. knife:9 is clamped to level 6 and, with two
        /// coordinates, gets rotation 0; claws with level x reads as level 1 and keeps rotation 3.
        /// Kept items get uids 1 and 2 in order.
        /// </summary>
        [Fact]
        public void ParseBuildSkipsBadPartsAndClampsLevels()
        {
            TestData.Fresh();
            var items = Profile.ParseBuild("!mage:2;knife:9@1,2;ghost:1@0,0,0;arrow@3;claws:x@4,0,3");
            Assert.Equal(2, items.Count);
            Assert.Equal((1, "knife", 6, 1, 2, 0), (items[0].uid, items[0].id, items[0].level, items[0].x, items[0].y, items[0].rot));
            Assert.Equal((2, "claws", 1, 3), (items[1].uid, items[1].id, items[1].level, items[1].rot));
            Assert.Empty(Profile.ParseBuild(""));
        }

        /// <summary>
        /// WithSandbox loads the build in place of the profile, runs the function and puts the
        /// earlier data back. Inside, the mage is at MaxLevel, the knife is the only item and all 6
        /// * MaxRows cells are open, while Save leaves slot 1's gold at 0. An unknown archetype
        /// leaves archetype null, and a throwing function inside an outer sandbox still restores
        /// the outer data.
        /// </summary>
        [Fact]
        public void WithSandboxReadsTheBuildAndRestoresThePreviousState()
        {
            TestData.Fresh();
            var mage = Db.Archetype("mage");
            var seen = Profile.WithSandbox("!mage:9;knife:2@1,1,1", () =>
            {
                Profile.Data.gold = 999;
                Profile.Save();
                return (Profile.InSandbox, Archetypes.Current, Archetypes.Level(mage), Profile.Data.items.Count,
                    Profile.Data.openCells.Count);
            });
            Assert.Equal((true, mage, Archetypes.MaxLevel, 1, 6 * Archetypes.MaxRows), seen);
            Assert.False(Profile.InSandbox);
            Assert.Equal(0, Profile.Data.gold);
            Assert.Equal(0, Profile.PeekSlot(1).gold);

            Profile.BeginSandbox("!ghost:2;arrow:1@0,0,0");
            try
            {
                var outer = Profile.Data;
                Assert.Null(outer.archetype);
                Assert.Throws<InvalidOperationException>(() =>
                    Profile.WithSandbox<int>("!warrior:1", () => throw new InvalidOperationException()));
                Assert.Same(outer, Profile.Data);
            }
            finally { Profile.EndSandbox(); }
        }
    }
}
