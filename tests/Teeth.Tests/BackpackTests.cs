/*
 * Tests the backpack grid, storage, companion links, mirrors, brackets and archetype progress
 * through the static Backpack, Profile and Archetypes calls, checking each result against worked
 * positions, prices and levels. Most tests begin with TestData.Fresh() and then either change
 * Profile.Data directly or build a throwaway layout with Profile.WithSandbox, which returns
 * whatever its callback returns. A sandbox build lists items as id:level@x,y with an optional
 * rotation, after an optional !archetype:level part, and the comments number the items 1, 2, 3 in
 * that order, matching their uids. The helpers Shadows and Effect reduce a build to the link facts
 * a test compares. All of this state is static, and the assembly turns off parallel test runs.
 */
using System.Linq;
using Teeth;
using UnityEngine;
using Xunit;

namespace Teeth.Tests
{
    public class BackpackTests
    {
        static GameDatabase Db => GameDatabase.I;
        /// <summary>
        /// Looks the item up in the profile, not the database, and gives the first match by id, or
        /// null when the profile holds none.
        /// </summary>
        static ItemData Item(string id) => Profile.Data.items.Find(d => d.id == id);
        static Vector2Int V(int x, int y) => new Vector2Int(x, y);
        // Build string cells of the mage (5 rows): "..##..", ".#OO#.", "#EOOE#", ".#OO#.", "..##.."

        [Fact]
        public void PlaceAndRotateStayOnOpenFreeCells()
        {
            TestData.Fresh();
            var knife = Item("knife");
            var knuckles = Item("knuckles");
            // a new game auto-places the starting items on the open 4x2 block at (1,1)
            Assert.True(knife.onGrid && knife.x == 1 && knife.y == 1 && knife.rot == 0);
            Assert.True(knuckles.onGrid && knuckles.x == 2 && knuckles.y == 1);

            Assert.False(Backpack.Place(knuckles, 4, 2, 0));      // (5,2) is not open
            Assert.False(Backpack.Place(knuckles, 1, 2, 0));      // (1,2) holds the knife
            // A refused Place leaves x, y and rot exactly as they were.
            Assert.Equal((2, 1, 0), (knuckles.x, knuckles.y, knuckles.rot));

            Assert.True(Backpack.Place(knuckles, 4, 1, 5));       // rot 5 is one turn: upright
            Assert.Equal(1, knuckles.rot);
            // At rot 0 the knuckles lie across (2,1) and (3,1); turned once they stand on (4,1)
            // and (4,2), listed top cell first.
            Assert.Equal(new[] { V(4, 1), V(4, 2) }, Backpack.Occupied(knuckles));
            Assert.True(Backpack.Place(knife, 1, 1, 1));          // turns over its own cell
            // Lying down, the knife covers (1,1) and (2,1) and gives up (1,2), so Place may reuse
            // cells the moving item already held.
            Assert.Same(knife, Backpack.ItemAt(V(2, 1)));
            Assert.Null(Backpack.ItemAt(V(1, 2)));

            var claws = Db.Item("claws");                         // L: (0,0),(1,0),(0,1)
            // Here one turn sends each cell (x,y) of the L to (1 - y, x), and the cells keep the
            // order of the unturned shape: (0,0) to (1,0), (1,0) to (1,1), (0,1) to (0,0).
            Assert.Equal(new[] { V(1, 0), V(1, 1), V(0, 0) }, Backpack.ShapeCells(claws, 1));
            // A negative rotation is accepted: turned -1, the upright 1x3 arrow lies 3 wide and 1
            // tall.
            Assert.Equal(V(3, 1), Backpack.ShapeSize(Db.Item("arrow"), -1));
        }

        [Fact]
        public void AutoPlaceAndStorageFindFreeSpots()
        {
            TestData.Fresh();
            var a1 = Profile.AddItem("arrow", 1);
            // With the knife on (1,1)-(1,2) and the knuckles on (2,1)-(3,1), the free cells of the
            // 4x2 block are (4,1) and (2,2)-(4,2), so only row 2 can take three cells in a line.
            Assert.True(Backpack.TryAutoPlace(a1));               // too tall upright: lies at (2,2)
            Assert.Equal((2, 2, 1), (a1.x, a1.y, a1.rot));
            var a2 = Profile.AddItem("arrow", 1);
            // No spot is left, so the second arrow stays off the grid and is the only item
            // StorageItems reports; the placed starting items are not in storage.
            Assert.False(Backpack.TryAutoPlace(a2));
            Assert.False(a2.onGrid);
            Assert.Equal(new[] { a2 }, Backpack.StorageItems());

            var s1 = Profile.AddItem("arrow", 1);
            Backpack.ToStorage(s1, 0, 0, 0);
            var s2 = Profile.AddItem("knife", 1);
            Backpack.ToStorage(s2, 0, 1, 0);                      // overlaps s1
            // Nothing comes back, as every storage item found a spot; s1 keeps its spot, and the
            // others are placed in StorageItems order, so a2, added before s2, takes (1,0) first
            // and s2 gets (2,0).
            Assert.Empty(Backpack.EnsureStoragePositions(Backpack.StorageItems()));
            Assert.Equal((0, 0), (s1.sx, s1.sy));                 // a valid spot is kept
            Assert.Equal((1, 0), (a2.sx, a2.sy));                 // the rest go to the first free spots
            Assert.Equal((2, 0), (s2.sx, s2.sy));
            Assert.True(Backpack.StorageHasRoom(Db.Item("lance")));
        }

        [Fact]
        public void OnlyFunctionalItemsLinkCompanionsToTouchedWeapons()
        {
            TestData.Fresh();
            // 1 knife, 2 wire half off the layout, 3 wire, 4 knuckles, 5 knife off the layout, 6 superconductor
            Profile.WithSandbox("!mage:1;knife:1@2,0,0;copper_wire:1@3,0,0;copper_wire:1@3,1,0;"
                + "knuckles:1@0,2,0;knife:1@0,3,0;superconductor:1@1,3,0", () =>
            {
                var items = Profile.Data.items;
                Assert.True(Backpack.IsFunctional(items[0]));
                Assert.False(Backpack.IsFunctional(items[1]));
                Assert.False(Backpack.IsFunctional(items[4]));
                // The unknown id is added straight to the profile list with no position; Links
                // must still return the other links.
                items.Add(new ItemData { uid = 7, id = "gone" });   // in storage, its config missing
                var links = Backpack.Links();
                // Wire 2 (half off the layout) and knife 5 (off the layout) are not functional, so
                // the only links are wire 3 to knife 1 and superconductor 6 to knuckles 4.
                Assert.Equal(new[] { (3, 1), (6, 4) }, links.Select(l => (l.companion.uid, l.weapon.uid)));
                // A link keeps the touching pair of cells, here the wire's (3,1) beside the
                // knife's (2,1).
                Assert.Equal((V(3, 1), V(2, 1)), (links[0].companionCell, links[0].weaponCell));
                // Lists the weapons a superconductor at (2,2), rot 0, would touch: knife 1 and
                // knuckles 4.
                var preview = Backpack.PreviewLinks(Db.Item("superconductor"), 2, 2, 0, -1);
                Assert.Equal(new[] { 1, 4 }, preview.Select(d => d.uid));
                return 0;
            });
        }

        // mage at level mageLevel; 1 knife at (2,1); 2 and 3 copper wires touching it; 4 superconductor touching it
        static (bool[] inactive, bool aware) Shadows(int mageLevel, int wire2Level, int wire3Level) => Profile.WithSandbox(
            $"!mage:{mageLevel};knife:1@2,1,0;copper_wire:{wire2Level}@3,1,0;copper_wire:{wire3Level}@3,2,0;superconductor:1@1,1,0", () =>
            {
                var links = Backpack.EffectiveLinks();
                // All three companions touch knife 1, so there are three links; companion uids 2
                // to 4 index the array as 0 to 2.
                Assert.Equal(3, links.Count);
                var inactive = new bool[3];
                foreach (var l in links) inactive[l.companion.uid - 2] = Backpack.IsInactive(l, links);
                return (inactive, links.Find(l => l.companion.uid == 3).aware);
            });

        [Fact]
        public void TheWeakerTwinOnAWeaponIsShadowedUnlessAware()
        {
            TestData.Fresh();
            // The two copper wires are twins on one knife, so one of them is inactive; the
            // superconductor has no twin and stays active.
            var (inactive, aware) = Shadows(1, 1, 1);
            Assert.Equal(new[] { false, true, false }, inactive);    // a tie shadows the higher uid
            Assert.False(aware);
            Assert.Equal(new[] { true, false, false }, Shadows(1, 1, 2).inactive);   // level wins
            // at level 3 the mage's enchanted cell (4,2) makes wire 3 aware: nobody is shadowed
            (inactive, aware) = Shadows(3, 1, 1);
            Assert.Equal(new[] { false, false, false }, inactive);
            Assert.True(aware);
        }

        [Fact]
        public void MergeJoinsTwinsOfOneLevelBelowTheCap()
        {
            TestData.Fresh();
            var knife = Item("knife");
            var copy = Profile.AddItem("knife", 1);
            Assert.False(Backpack.CanMerge(knife, knife));
            Assert.False(Backpack.CanMerge(Item("knuckles"), knife));
            // The first argument is merged into the second: the copy leaves the profile and the
            // knife keeps its place at level 2.
            Assert.True(Backpack.Merge(copy, knife));
            Assert.Equal(2, knife.level);
            Assert.Null(Profile.FindItem(copy.uid));
            Assert.True(knife.onGrid && knife.x == 1 && knife.y == 1);
            Assert.False(Backpack.Merge(Profile.AddItem("knife", 1), knife));   // levels differ
            var top = Profile.AddItem("knife", 6);
            Assert.False(Backpack.CanMerge(Profile.AddItem("knife", 6), top));  // max level
        }

        [Fact]
        public void CellsAreBoughtNextToOpenOnesAtARisingPrice()
        {
            TestData.Fresh();
            var data = Profile.Data;
            Assert.False(Backpack.CanBuyCell(V(0, 0)));           // no open neighbour
            Assert.False(Backpack.CanBuyCell(V(1, 1)));           // already open
            Assert.False(Backpack.CanBuyCell(V(6, 1)));           // off the grid
            // The first cell costs 20; once one is bought the next costs 40.
            Assert.Equal(20, Backpack.NextCellPrice());
            data.gold = 30;
            Assert.True(Backpack.TryBuyCell(V(0, 1)));
            // 30 gold minus the price of 20 leaves 10, and one cell is counted as bought.
            Assert.Equal((10, 1), (data.gold, data.cellsBought));
            Assert.True(Backpack.IsOpen(V(0, 1)));
            Assert.True(Backpack.CanBuyCell(V(0, 0)));            // now next to an open cell
            Assert.Equal(40, Backpack.NextCellPrice());
            Assert.False(Backpack.TryBuyCell(V(0, 0)));           // too poor
            // A refused purchase changes neither gold nor the bought count.
            Assert.Equal((10, 1), (data.gold, data.cellsBought));
            data.treeNodes.Add("archetype_cells");                // -25%
            // 40 less 25% is 30.
            Assert.Equal(30, Backpack.NextCellPrice());
        }

        [Fact]
        public void FirstFreePickSwapsTheBasicsForTheStarter()
        {
            TestData.Fresh();
            var warrior = Db.Archetype("warrior");
            var kept = Profile.AddItem("claws", 1);
            Assert.True(Archetypes.CanPickFree(warrior));
            Assert.True(Archetypes.Select(warrior, Db.Item("lance")));
            Assert.Same(warrior, Archetypes.Current);
            Assert.True(Archetypes.Owned(warrior));
            Assert.False(Archetypes.FirstPick);
            // OrderBy(s => s != "lance") puts lance first, since false sorts before true, so the
            // check does not depend on list order; the basics are gone and the bought claws
            // remain.
            Assert.Equal(new[] { "lance", "claws" }, Profile.Data.items.Select(d => d.id).OrderBy(s => s != "lance"));
            var lance = Item("lance");
            Assert.True(lance.onGrid && lance.x == 1 && lance.y == 1);
            Assert.False(kept.onGrid);
            // The open cells become the warrior's starting cells.
            Assert.Equal(Archetypes.StartCells(warrior), Profile.Data.openCells);
            Assert.False(Archetypes.Select(Db.Archetype("hunter")));   // not owned and no longer free

            TestData.Fresh();                                     // after a run the basics stay
            Profile.Data.runsPlayed = 1;
            Assert.True(Archetypes.Select(Db.Archetype("hunter"), Db.Item("arrow")));
            // The arrow takes (1,1), while knife and knuckles stay on the grid: three placed
            // items.
            Assert.Equal(3, Profile.Data.items.Count(d => d.onGrid));
            Assert.Equal((1, 1), (Item("arrow").x, Item("arrow").y));
        }

        [Fact]
        public void ArchetypesAreBoughtWithGoldAndSouls()
        {
            TestData.Fresh();
            var data = Profile.Data;
            var mage = Db.Archetype("mage");
            Assert.True(Archetypes.Select(Db.Archetype("warrior")));
            data.gold = 1600;
            data.souls = 1499;
            Assert.False(Archetypes.TryBuy(mage));
            data.souls = 1500;
            Assert.True(Archetypes.TryBuy(mage));
            // The mage costs 1500 gold and 1500 souls, so 1600 and 1500 become 100 and 0; buying
            // does not switch the current archetype.
            Assert.Equal((100, 0), (data.gold, data.souls));
            Assert.True(Archetypes.Owned(mage));
            Assert.Same(Db.Archetype("warrior"), Archetypes.Current);
            data.gold = data.souls = 5000;
            Assert.False(Archetypes.TryBuy(mage));                // already owned
        }

        [Fact]
        public void KillsGiveXpAndLevels()
        {
            TestData.Fresh();
            // The tuple is the xp gained, then the level before and after; with no archetype
            // chosen nothing is gained or recorded.
            Assert.Equal((0, 1, 1), Archetypes.AddXp(100));    // nobody chosen
            Assert.Empty(Profile.Data.archetypes);
            Assert.True(Archetypes.Select(Db.Archetype("warrior")));
            Assert.Equal((599, 1, 1), Archetypes.AddXp(599));
            // 599 + 1 = 600 reaches level 2.
            Assert.Equal((1, 1, 2), Archetypes.AddXp(1));
            Profile.Data.treeNodes.Add("archetype_xp");           // +25%
            // 3 × 1.25 = 3.75 comes back as 4, and 600 + 4 = 604 in total.
            Assert.Equal((4, 2, 2), Archetypes.AddXp(3));
            Assert.Equal(604, Archetypes.Xp(Archetypes.Current));
            // Level 2 spans 600 to 2000, so 1300 is (1300 - 600) / (2000 - 600) = 0.5 of the way,
            // 700 short of level 3.
            Assert.Equal(0.5f, Archetypes.LevelProgress(1300));
            Assert.Equal(700, Archetypes.XpToNext(1300));
            // Levels stop at 5; at 10000 xp nothing is left to gain and progress reads 1.
            Assert.Equal((5, 0, 1f), (Archetypes.LevelOf(99999), Archetypes.XpToNext(10000), Archetypes.LevelProgress(10000)));
            // Kill xp depends on the enemy: 1 for a crawler, 5 for a brute, 50 for the vulture
            // boss and 0 for null.
            Assert.Equal(new[] { 1, 5, 50, 0 }, new[] { Db.Enemy("crawler"), Db.Enemy("brute"), Db.Enemy("boss_vulture"), null }
                .Select(Archetypes.XpForKill));
        }

        [Fact]
        public void EnchantedCellsWakeAtLevelThree()
        {
            TestData.Fresh();
            Archetypes.Select(Db.Archetype("warrior"), Db.Item("lance"));
            var lance = Item("lance");
            Assert.True(Backpack.Place(lance, 1, 2, 0));          // over the enchanted (2,2)
            // Below level 3 no cell is enchanted, so the lance is not on Superiority.
            Assert.Equal(CellEnchant.None, Archetypes.EnchantAt(V(2, 2)));
            Assert.False(Archetypes.OnEnchant(lance, CellEnchant.Superiority));
            // 2000 xp reaches level 3, which wakes the warrior's Superiority on (2,2) alone.
            Archetypes.AddXp(2000);
            Assert.Equal(CellEnchant.Superiority, Archetypes.Enchant);
            Assert.Equal(CellEnchant.None, Archetypes.EnchantAt(V(2, 1)));
            Assert.True(Archetypes.OnEnchant(lance, CellEnchant.Superiority));
            Assert.False(Archetypes.OnEnchant(lance, CellEnchant.Awareness));
            // Gives the enchanted cell under the lance through the out argument.
            Assert.True(Backpack.EnchantCell(lance, CellEnchant.Superiority, out var cell));
            Assert.Equal(V(2, 2), cell);
        }

        [Fact]
        public void SwitchingKeepsEachArchetypesCellsAndLayout()
        {
            TestData.Fresh();
            var data = Profile.Data;
            var warrior = Db.Archetype("warrior");
            var mage = Db.Archetype("mage");
            Archetypes.Select(warrior, Db.Item("lance"));
            var lance = Item("lance");
            data.gold = 20;
            Assert.True(Backpack.TryBuyCell(V(0, 1)));
            Assert.True(Backpack.Place(lance, 1, 2, 0));
            data.gold = data.souls = 1500;
            Assert.True(Archetypes.TryBuy(mage));

            Assert.True(Archetypes.Select(mage));
            Assert.False(lance.onGrid);
            // Bought cells belong to each archetype: the mage starts with 8 open cells and none
            // bought, and the warrior's lance leaves the grid.
            Assert.Equal((0, 8), (data.cellsBought, data.openCells.Count));
            var knife = Profile.AddItem("knife", 1);
            Assert.True(Backpack.Place(knife, 3, 1, 0));

            Assert.True(Archetypes.Select(warrior));
            Assert.True(lance.onGrid && lance.x == 1 && lance.y == 2);
            Assert.False(knife.onGrid);
            // The warrior's 8 starting cells plus the bought (0,1) make 9, and its layout comes
            // back with it.
            Assert.Equal((1, 9), (data.cellsBought, data.openCells.Count));
            Assert.True(Backpack.IsOpen(V(0, 1)));
            Assert.False(Archetypes.Select(warrior));             // already current

            Assert.True(Archetypes.Select(mage));
            Assert.True(knife.onGrid && knife.x == 3 && knife.y == 1);
            Assert.False(lance.onGrid);

            var hunter = Db.Archetype("hunter");                  // a first switch to one without a layout: no cells
            Archetypes.Progress(hunter, true).owned = true;
            var layout = hunter.layout;
            // The database is shared by later tests, so finally restores the layout even when the
            // assert fails.
            hunter.layout = null;
            try { Assert.True(Archetypes.Select(hunter)); }
            finally { hunter.layout = layout; }
            Assert.Equal("hunter", data.archetype);
            Assert.Empty(data.openCells);
            Assert.False(knife.onGrid);
        }

        // Builds without an archetype part use the plain 6x4 grid, all open.
        [Fact]
        public void AMirrorReflectsATouchingCompanionAcrossItself()
        {
            TestData.Fresh();
            // 1 wire (0,0)-(1,0), 2 mirror at (2,0), 3 knife (5,0)-(5,1), 4 knife (0,1)-(0,2)
            Profile.WithSandbox("copper_wire:2@0,0;mirror:3@2,0;knife:1@5,0;knife:1@0,1", () =>
            {
                var ph = Assert.Single(Backpack.Phantoms());
                Assert.Equal((2, 1, false), (ph.mirror.uid, ph.source.uid, ph.forbidden));
                Assert.True(ph.HasRoom);                          // two cells thick: lands at (3,0), right past the mirror
                // The phantom copies the wire's id and level and sits at (3,0).
                Assert.Equal(("copper_wire", 2, 3, 0, -12), (ph.item.id, ph.item.level, ph.item.x, ph.item.y, ph.item.uid));
                var links = Backpack.Links();
                Assert.Equal(new[] { (1, 4, 0), (-12, 3, 2) },
                    links.Select(l => (l.companion.uid, l.weapon.uid, l.mirror?.uid ?? 0)));
                // Mirror 2 is level 3 in this build.
                Assert.Equal(0.7f, Backpack.MirrorStrength(ph.mirror));
                return 0;
            });
        }

        [Fact]
        public void MirrorsSkipWeaponsForbidBridgesAndMirrorsAndShareNoCell()
        {
            TestData.Fresh();
            Assert.True(Backpack.CanMirror(Db.Item("copper_wire")));
            Assert.False(Backpack.CanMirror(Db.Item("mirror")));
            Assert.False(Backpack.CanMirror(Db.Item("brackets")));
            // Mirrors reflect companions such as the wire, but not mirrors, brackets or weapons.
            Assert.False(Backpack.CanMirror(Db.Item("knife")));
            // 1 superconductor, 2 mirror, (2,0) free, 3 mirror, 4 superconductor on row 0;
            // 5 brackets under mirror 2, 6 knife under mirror 3
            Profile.WithSandbox("superconductor:1@0,0;mirror:1@1,0;mirror:1@3,0;superconductor:1@4,0;"
                + "brackets:1@1,1;knife:1@3,1", () =>
            {
                var phantoms = Backpack.Phantoms();
                // both superconductors reflect onto (2,0): the first pair wins it
                Assert.Equal(new[] { (2, 1, false, true), (2, 5, true, false), (3, 4, false, false) },
                    phantoms.Select(p => (p.mirror.uid, p.source.uid, p.forbidden, p.HasRoom)));
                Assert.Equal((2, 0), (phantoms[0].item.x, phantoms[0].item.y));
                return 0;
            });
        }

        /// <summary>
        /// Writes each effective link as companion&gt;weapon, adds ~via for a bridged link and *
        /// for an inactive one, in EffectiveLinks order.
        /// </summary>
        static string Effect(string build) => Profile.WithSandbox(build, () =>
        {
            var links = Backpack.EffectiveLinks();
            return string.Join(" ", links.Select(l => $"{l.companion.uid}>{l.weapon.uid}"
                + (l.via != null ? "~" + l.via.uid : "") + (Backpack.IsInactive(l, links) ? "*" : "")));
        });

        [Fact]
        public void BracketsJoiningTwoWeaponsShareTheirCompanions()
        {
            TestData.Fresh();
            // 1 knife (0,0), 2 brackets (1,0)-(2,0), 3 knife (3,0); 4 wire (1,1)-(2,1) touching both knives;
            // 5 superconductor at (4,1) touching knife 3 only
            const string build = "knife:1@0,0;brackets:1@1,0;knife:1@3,0;copper_wire:1@1,1;superconductor:1@4,1";
            Profile.WithSandbox(build, () =>
            {
                var direct = Backpack.Links();
                // Brackets 2 touch knives 1 and 3, making one group with a link to each.
                var g = Assert.Single(Backpack.BracketGroups(direct));
                Assert.Equal(2, g.acting.uid);
                Assert.Equal(new[] { 1, 3 }, g.links.Select(l => l.weapon.uid));
                // Wire 4 touches both knives already, so only superconductor 5 gains a bridged
                // link, to knife 1.
                var b = Assert.Single(Backpack.BridgedLinks(direct));   // the wire has both already
                Assert.Equal((5, 1, 2), (b.companion.uid, b.weapon.uid, b.via.uid));
                // A bridged link keeps the real cells, (4,1) and (0,0), even though they do not
                // touch.
                Assert.Equal((V(4, 1), V(0, 0)), (b.companionCell, b.weaponCell));
                return 0;
            });
            // The brackets count as a companion of both knives.
            Assert.Equal("2>1 2>3 4>1 4>3 5>3 5>1~2", Effect(build));   // all take effect
            // with one weapon the brackets do nothing
            Assert.Equal("2>1* 3>1", Effect("knife:1@0,0;brackets:1@1,0;superconductor:1@0,2"));
            // Brackets touching a single weapon form no group.
            Assert.Empty(Profile.WithSandbox("knife:1@0,0;brackets:1@1,0", () => Backpack.BracketGroups(Backpack.Links())));
        }

        [Fact]
        public void BridgedAndMirroredTwinsGiveWayToDirectOnes()
        {
            TestData.Fresh();
            // knives 1 and 3 bridged by 2; wire 4 touches knife 1, wire 5 knife 3
            const string bridged = "knife:1@0,0;brackets:1@1,0;knife:1@3,0;copper_wire:{0}@0,2;copper_wire:{1}@4,1";
            // With level-1 twins, the direct links win and both bridged ones are inactive.
            Assert.Equal("2>1 2>3 4>1 5>3 5>1~2* 4>3~2*", Effect(string.Format(bridged, 1, 1)));
            // With wire 5 at level 2, it wins knife 1 over the direct wire 4 through the brackets,
            // and it also stays active on knife 3.
            Assert.Equal("2>1 2>3 4>1* 5>3 5>1~2 4>3~2*", Effect(string.Format(bridged, 1, 2)));   // level first
            // wire 1 reflected by mirror 2 onto knife 3, which wire 4 touches directly
            Assert.Equal("4>3 -12>3*", Effect("copper_wire:1@0,0;mirror:1@2,0;knife:1@3,1;copper_wire:1@4,1"));
        }
    }
}
