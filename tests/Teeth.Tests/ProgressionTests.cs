/*
 * Covers the meta progression a profile builds between runs: vows and their oath cap, victories
 * that raise it and open difficulties, the soul tree, the altar graph, the pit's feeding and
 * offerings, challenges, achievements, and the random picks of death phrases and bosses. Most
 * tests call Profile methods that read and change Profile.Data in place, then check both the
 * returned value and the fields it touched. Victories count for the currently selected archetype,
 * so tests that need oaths first select the warrior.
 */
using System.Collections.Generic;
using Teeth;
using UnityEngine;
using Xunit;

namespace Teeth.Tests
{
    public class ProgressionTests
    {
        static GameDatabase Db => GameDatabase.I;
        static SaveData Data => Profile.Data;

        /// <summary>
        /// Select returns false when the archetype cannot be taken, so a failed pick stops the test
        /// at once.
        /// </summary>
        static void PickWarrior() => Assert.True(Archetypes.Select(Db.Archetype("warrior")));

        /// <summary>
        /// Vows stay locked until the first victory; a win at 0 gives a cap of 1 oath and one at 1
        /// raises it to 2. ToggleVow adds a vow whose cost fits under the cap, removes one already
        /// chosen and returns true either way; enemy_hp costs one oath and gives a 0.05 bonus.
        /// </summary>
        [Fact]
        public void VowsToggleWithinTheCapAndStaySaved()
        {
            TestData.Fresh();
            PickWarrior();
            Assert.False(Profile.ToggleVow(Db.Vow("enemy_hp")));   // locked before the first victory
            Profile.RecordVictory(0);                               // cap 1
            Assert.True(Profile.ToggleVow(Db.Vow("enemy_hp")));
            Assert.False(Profile.ToggleVow(Db.Vow("maw_speed")));  // over the cap
            Assert.Equal(1, Profile.Oaths);
            Assert.Equal(0.05f, Profile.VowBonus, 4);
            Assert.True(Profile.ToggleVow(Db.Vow("enemy_hp")));    // put down
            Assert.Equal(0, Profile.Oaths);
            Assert.False(Profile.ToggleVow(Db.Vow("less_hearts"))); // costs 2
            Profile.RecordVictory(1);                               // cap 2
            Assert.True(Profile.ToggleVow(Db.Vow("less_hearts")));
            Assert.Equal(2, Profile.Oaths);

            // After a reload the choice is still there, and RunVows built from the selected list
            // counts 2 oaths and reports LessHearts as 1.
            Profile.Load();
            Assert.True(Profile.IsVowSelected(Db.Vow("less_hearts")));
            var run = new RunVows(Profile.SelectedVows);
            Assert.Equal(2, run.Oaths);
            Assert.Equal(1, run.LessHearts);
        }

        /// <summary>
        /// RecordVictory returns the new cap, or -1 when the record did not rise: wins at 0, 0, 2,
        /// 1 give 1, -1, 3, -1, so the cap is the record plus one. An archetype with no record
        /// still gets cap 1 once oaths are open, and reaching cap 3 opens the difficulty from wrath
        /// 3 and adds the scythe to the shop pool, while wrath 6 stays shut.
        /// </summary>
        [Fact]
        public void VictoriesRaiseTheClassCapAndUnlockDifficulties()
        {
            TestData.Fresh();
            PickWarrior();
            var warrior = Db.Archetype("warrior");
            var mage = Db.Archetype("mage");
            var wrath3 = Db.difficulties.Find(d => d.wrathFrom == 3);
            var scythe = Db.Item("scythe");   // joins the chests from Wrath 3
            Assert.Equal(0, Profile.OathCap(warrior));
            Assert.False(Profile.IsUnlocked(wrath3));
            Assert.DoesNotContain(scythe, Profile.ShopPool());

            Assert.Equal(1, Profile.RecordVictory(0));    // first victory opens the oaths
            Assert.Equal(-1, Profile.RecordVictory(0));
            Assert.Equal(3, Profile.RecordVictory(2));
            Assert.Equal(-1, Profile.RecordVictory(1));   // a lower victory keeps the record
            Assert.Equal(2, Profile.OathRecord(warrior));
            Assert.Equal(-1, Profile.OathRecord(mage));
            Assert.Equal(1, Profile.OathCap(mage));
            Assert.Equal(3, Profile.BestOathCap);
            Assert.True(Profile.IsUnlocked(wrath3));
            Assert.False(Profile.IsUnlocked(Db.difficulties.Find(d => d.wrathFrom == 6)));
            Assert.Contains(scythe, Profile.ShopPool());

            // A win at wrathMax yields every oath at once and opens the last difficulty.
            Assert.Equal(Profile.TotalOaths, Profile.RecordVictory(Db.wrathMax));   // all oaths
            Assert.True(Profile.IsUnlocked(Db.difficulties[Db.difficulties.Count - 1]));
        }

        /// <summary>
        /// With cap 3 the three one-oath vows fit, so TrimVows changes nothing and returns false.
        /// After switching archetype it removes from the end of the list, so enemy_hp, taken first,
        /// is the one kept.
        /// </summary>
        [Fact]
        public void TrimPutsDownTheLastTakenVowsAboveTheCap()
        {
            TestData.Fresh();
            PickWarrior();
            Profile.RecordVictory(2);   // warrior cap 3
            foreach (var id in new[] { "enemy_hp", "maw_speed", "night" })
                Assert.True(Profile.ToggleVow(Db.Vow(id)));
            Assert.False(Profile.TrimVows());

            var mage = Db.Archetype("mage");
            // Marking the mage owned lets Select succeed without buying it.
            Archetypes.Progress(mage, true).owned = true;
            Assert.True(Archetypes.Select(mage));   // mage cap 1
            Assert.True(Profile.TrimVows());
            Assert.Equal(new List<string> { "enemy_hp" }, Data.vows);

            Data.vowsUnlocked = false;   // locked oaths drop every stored id
            Assert.True(Profile.TrimVows());
            Assert.Empty(Data.vows);
        }

        [Fact]
        public void SelectedOathsPickTheHighestReachedWrathTier()
        {
            TestData.Fresh();
            PickWarrior();
            Profile.RecordVictory(Db.wrathMax);
            // SelectedDifficulty is the highest tier whose wrathFrom the current oath count has
            // reached: counts 1 and 2 stay at 0, 3 to 5 give 3, 6 to 9 give 6, and 10 or more give
            // 10. Taking every vow fills the wrath and selects the final difficulty, and a
            // negative count falls back to the first tier.
            Assert.Equal(0, Profile.SelectedDifficulty.wrathFrom);
            var picked = new List<int>();
            foreach (var v in Db.vows)
            {
                Assert.True(Profile.ToggleVow(v));
                picked.Add(Profile.SelectedDifficulty.wrathFrom);
            }
            // Oaths 1,2,3,4,5,6,7,8,9,10,12,13,15 (less_hearts and second_boss cost 2).
            Assert.Equal(new List<int> { 0, 0, 3, 3, 3, 6, 6, 6, 6, 10, 10, 10, 10 }, picked);
            Assert.True(Profile.WrathFull);
            Assert.True(Profile.SelectedDifficulty.isFinal);
            Assert.Same(Db.difficulties[0], Db.WrathTier(-1));
        }

        /// <summary>
        /// A tree node needs enough great souls and, for vein, the profit node first, and can be
        /// bought once. Each purchase takes its cost from greatSouls and adds it to pitGreatSpent;
        /// TreeSum reads 0.1 for gold gain and 0 for an effect with no bought node, and Node
        /// returns the bought node for an effect or null.
        /// </summary>
        [Fact]
        public void TreeNodesNeedTheirParentSoulsAndOffering()
        {
            TestData.Fresh();
            var profit = Db.Node("soul_gain");
            var vein = Db.Node("gold_gain");
            Assert.False(Profile.TryBuyNode(profit));   // no great souls
            Data.greatSouls = 20;
            Assert.False(Profile.TryBuyNode(vein));     // requires profit
            Assert.True(Profile.TryBuyNode(profit));
            Assert.False(Profile.TryBuyNode(profit));
            Assert.True(Profile.TryBuyNode(vein));
            Assert.Equal(20 - profit.cost - vein.cost, Data.greatSouls);
            Assert.Equal(profit.cost + vein.cost, Data.pitGreatSpent);
            Assert.Equal(0.1f, Profile.TreeSum(TreeEffect.GoldGain), 4);
            Assert.Equal(0f, Profile.TreeSum(TreeEffect.BossGreatSouls));
            Assert.True(Profile.Has(TreeEffect.SoulGain));
            Assert.Same(vein, Profile.Node(TreeEffect.GoldGain));
            Assert.Null(Profile.Node(TreeEffect.SpitChest));

            // A node tied to an offering gift stays hidden and unbuyable until the offering
            // reaches that gift.
            var hidden = ScriptableObject.CreateInstance<TreeNodeConfig>();
            hidden.id = "hidden"; hidden.cost = 1; hidden.requiredOffering = OfferingUnlock.Pixie;
            Assert.False(Profile.NodeVisible(hidden));
            Assert.False(Profile.CanBuyNode(hidden));
            Data.offering = 3 * Db.vortex.offeringStep;   // the pixie is the third gift
            Assert.True(Profile.NodeVisible(hidden));
            Assert.True(Profile.CanBuyNode(hidden));
        }

        /// <summary>
        /// The altar grows from its owned root: a node is reachable when linked to an owned one,
        /// with the link read from either end, as haste shows. Each purchase costs 20 more than the
        /// last, 30, 50, 70, then 90, and a failed buy keeps the souls. The three bought nodes give
        /// a 1.1 weapon multiplier, one extra starting heart and AltarNodes progress 3.
        /// </summary>
        [Fact]
        public void AltarNodesOpenOutwardFromTheRootAtGrowingCost()
        {
            TestData.Fresh();
            var a = Db.altar;
            Assert.False(Profile.AltarReachable(a.Node(a.rootId)));   // owned already
            Assert.True(Profile.AltarReachable(a.Node("might")));
            Assert.False(Profile.AltarReachable(a.Node("elements")));
            Data.souls = 1000;
            Assert.False(Profile.TryBuyAltarNode(a.Node("elements")));
            Assert.Equal(1000, Data.souls);
            Assert.True(Profile.TryBuyAltarNode(a.Node("might")));       // 30
            Assert.True(Profile.TryBuyAltarNode(a.Node("elements")));    // 50
            // haste lists no links; the link is on might's side
            Assert.True(Profile.AltarReachable(a.Node("haste")));
            Assert.True(Profile.TryBuyAltarNode(a.Node("vigor")));       // 70
            Assert.Equal(1000 - 30 - 50 - 70, Data.souls);
            Assert.Equal(90, Profile.AltarNextCost);

            Data.souls = 89;
            Assert.False(Profile.TryBuyAltarNode(a.Node("haste")));
            Assert.Equal(1.1f, Profile.WeaponDamageMultiplier, 4);   // the root adds nothing
            Assert.Equal(1, Profile.AltarCount(AltarEffect.MaxHearts));
            Assert.Equal(Db.player.hearts + 1, Profile.StartHearts());
            Assert.Equal(3, Profile.AchievementProgress(Db.achievements.Find(x => x.type == AchievementType.AltarNodes)));
        }

        /// <summary>
        /// Feed levels cost 1, 2 and 3, so 10 great souls leave 4 before TryFeed fails with
        /// FeedMaxed set, and each level adds secondsPerFeed to the start time. OfferAll pours held
        /// great souls into the offering and returns the number of gifts it opened, or -1 when
        /// there is nothing to give.
        /// </summary>
        [Fact]
        public void PitFeedsAndOfferingsOpenTheirRewards()
        {
            TestData.Fresh();
            float start = Profile.StartTime();
            Assert.False(Profile.TryFeed());
            Data.greatSouls = 10;
            while (Profile.TryFeed()) { }
            Assert.True(Profile.FeedMaxed);
            Assert.Equal(10 - 6, Data.greatSouls);   // levels cost 1, 2, 3
            Assert.Equal(start + 3 * Db.vortex.secondsPerFeed, Profile.StartTime(), 4);

            string item = OfferingUnlock.Item("superconductor");
            Assert.False(Profile.OfferingUnlocked(OfferingUnlock.ChestRunner));
            Data.greatSouls = 25;
            Assert.Equal(2, Profile.OfferAll());     // 25 points: gifts at 10 and 20
            Assert.Equal(0, Data.greatSouls);
            Assert.Equal(-1, Profile.OfferAll());
            Assert.True(Profile.OfferingUnlocked(Db.Enemy("chest_runner").id));
            Assert.True(Profile.OfferingUnlocked(item));
            Assert.False(Profile.OfferingUnlocked(Db.Enemy("pixie").id));
            // An opened item gift joins both the reward items and the first difficulty's chest
            // pool.
            Assert.Contains(OfferingUnlock.ItemOf(item), Profile.RewardItems());
            Assert.Contains(OfferingUnlock.ItemOf(item), Profile.ChestPool(Db.difficulties[0]));

            Data.greatSouls = 200;
            Assert.Equal(8, Profile.OfferAll());     // fills to the max of 100
            Assert.Equal(Profile.OfferingMax, Data.offering);
            // Only the 75 that lift the offering from 25 to 100 are taken, leaving 125 of 200, and
            // pitGreatSpent ends at 6 for feeding plus 100 offered.
            Assert.Equal(125, Data.greatSouls);
            Assert.True(Profile.OfferingUnlocked(OfferingUnlock.Pixie));
            Assert.Equal(6 + 100, Data.pitGreatSpent);
            Assert.True(Profile.IsDone(Db.achievements.Find(x => x.type == AchievementType.PitSouls)));
        }

        /// <summary>
        /// Choosing a challenge turns endless mode off. SelectedChallenge stays null while vows are
        /// locked, yet returns the stored choice once they open, and choosing null clears it.
        /// CompleteChallenge is true only the first time and puts the reward into the reward and
        /// chest pools; finishing the challenge a trophy names brings that trophy into the next
        /// CheckAchievements list.
        /// </summary>
        [Fact]
        public void ChallengesAreChosenCompletedOnceAndGiveTheirReward()
        {
            TestData.Fresh();
            var c = Db.Challenge("no_dash");
            Data.endlessSelected = true;
            Profile.SelectChallenge(c);
            Assert.False(Data.endlessSelected);
            Assert.Null(Profile.SelectedChallenge);   // locked before the first victory
            Data.vowsUnlocked = true;
            Assert.Same(c, Profile.SelectedChallenge);
            Profile.SelectChallenge(null);
            Assert.Null(Profile.SelectedChallenge);

            Assert.DoesNotContain(c.reward, Profile.RewardItems());
            Assert.True(Profile.CompleteChallenge(c));
            Assert.False(Profile.CompleteChallenge(c));
            Assert.True(Profile.IsChallengeDone(c));
            Assert.Contains(c.reward, Profile.RewardItems());
            Assert.Contains(c.reward, Profile.ChestPool(Db.difficulties[0]));

            var trophy = Db.achievements.Find(x => x.type == AchievementType.Challenge);
            Assert.Equal(0, Profile.AchievementProgress(trophy));
            Assert.True(Profile.CompleteChallenge(trophy.challenge));
            Assert.Contains(trophy, Profile.CheckAchievements());
        }

        /// <summary>
        /// P reads the first achievement of each type. The kills trophy shows 3 rather than the 8
        /// total kills, so it follows one enemy; weapon kills shows the knife's 4, Total sums 40 +
        /// 2, BestRun keeps 30, gold held is the current 77, a pitGreatSpent of -1 reads as 0,
        /// ItemLevel reads the level-5 knife and one opened hub place counts 1.
        /// </summary>
        [Fact]
        public void AchievementProgressIsReadByType()
        {
            TestData.Fresh();
            int P(AchievementType t) => Profile.AchievementProgress(Db.achievements.Find(x => x.type == t));
            Profile.AddKill("crawler", 3);
            Profile.AddKill("flyer", 5);
            Profile.AddWeaponKills("knife", 4);
            Profile.AddWeaponKills("arrow", 9);
            Profile.AddStat("distance", 40);
            Profile.AddStat("distance", 2);
            Profile.RecordStat("kills", 30);
            Profile.RecordStat("kills", 20);
            Data.gold = 77;
            Data.pitGreatSpent = -1;
            Profile.AddItem("knife", 5);
            Data.hubOpened.Add("codex");
            Assert.Equal(3, P(AchievementType.Kills));
            Assert.Equal(4, P(AchievementType.WeaponKills));
            Assert.Equal(42, P(AchievementType.Total));
            Assert.Equal(30, P(AchievementType.BestRun));
            Assert.Equal(77, P(AchievementType.GoldHeld));
            Assert.Equal(0, P(AchievementType.PitSouls));
            Assert.Equal(5, P(AchievementType.ItemLevel));
            Assert.Equal(1, P(AchievementType.HubPlace));
            Assert.Equal(8, Profile.Kills(null));
        }

        /// <summary>
        /// GoldHeld uses killCount as its gold target. A trophy cannot be claimed until
        /// CheckAchievements marks it done; it stays done when the gold drops, and claiming pays
        /// rewardSouls once.
        /// </summary>
        [Fact]
        public void AchievementsAreCheckedAndClaimedOnce()
        {
            TestData.Fresh();
            var hoarder = Db.achievements.Find(x => x.type == AchievementType.GoldHeld);
            Data.gold = hoarder.killCount;
            Assert.False(Profile.TryClaim(hoarder));
            Assert.Equal(new List<AchievementConfig> { hoarder }, Profile.CheckAchievements());
            Data.gold = 0;
            Assert.Empty(Profile.CheckAchievements());   // done stays done
            Assert.True(Profile.HasUnclaimedRewards());
            int souls = Data.souls;
            Assert.True(Profile.TryClaim(hoarder));
            Assert.False(Profile.TryClaim(hoarder));
            Assert.Equal(souls + hoarder.rewardSouls, Data.souls);
            Assert.False(Profile.HasUnclaimedRewards());
        }

        /// <summary>
        /// ClaimAll keeps claiming while rewards finish more trophies: the knife trophy's
        /// rewardGold lifts gold exactly to the hoarder's target, so one call claims both and
        /// returns 2, and a second call finds nothing. The finished knife trophy also puts
        /// spin_knife among the achievement items.
        /// </summary>
        [Fact]
        public void ClaimAllRepeatsWhileRewardsFinishMoreTrophies()
        {
            TestData.Fresh();
            var knife = Db.achievements.Find(x => x.type == AchievementType.WeaponKills);
            var hoarder = Db.achievements.Find(x => x.type == AchievementType.GoldHeld);
            Data.gold = hoarder.killCount - knife.rewardGold;
            Profile.AddWeaponKills(knife.weapon.id, knife.killCount);
            int souls = Data.souls;
            Assert.Equal(new List<AchievementConfig> { knife }, Profile.CheckAchievements());
            Assert.Contains(Db.Item("spin_knife"), Profile.AchievementItems());
            Assert.Equal(2, Profile.ClaimAll());   // the knife's gold finishes the hoarder
            Assert.Equal(hoarder.killCount, Data.gold);
            Assert.Equal(souls + hoarder.rewardSouls, Data.souls);
            Assert.Equal(0, Profile.ClaimAll());
        }

        /// <summary>
        /// NextPhrase never returns the phrase it gave last from the same pool, yet over 60 calls
        /// reaches all three of a three-item pool. An empty pool gives an empty string, and a
        /// one-phrase pool repeats its only phrase.
        /// </summary>
        [Fact]
        public void PhrasesDoNotRepeatWithinAPool()
        {
            TestData.Fresh();
            var early = Db.phrases.deathEarly;
            string last = Profile.NextPhrase(early, 1);
            for (int i = 0; i < 20; i++)
            {
                string next = Profile.NextPhrase(early, 1);
                Assert.NotEqual(last, next);
                last = next;
            }
            var three = new List<string> { "a", "b", "c" };
            var seen = new HashSet<string>();
            last = null;
            for (int i = 0; i < 60; i++)
            {
                string next = Profile.NextPhrase(three, 7);
                Assert.NotEqual(last, next);
                seen.Add(last = next);
            }
            Assert.Equal(3, seen.Count);
            Assert.Equal("", Profile.NextPhrase(new List<string>(), 4));
            Assert.Equal("x", Profile.NextPhrase(new List<string> { "x" }, 1));
            Assert.Equal("x", Profile.NextPhrase(new List<string> { "x" }, 1));
        }

        /// <summary>
        /// A difficulty with a fixed boss returns it even when it was the last one. From a list, a
        /// previous vulture always yields teeth, no previous boss lets both appear over 40 picks,
        /// and a one-boss list repeats that boss rather than returning nothing.
        /// </summary>
        [Fact]
        public void PickBossKeepsAFixedBossAndAvoidsTheLastOfAList()
        {
            TestData.Fresh();
            var vulture = Db.Enemy("boss_vulture");
            var teeth = Db.Enemy("boss_teeth");
            var calm = Db.difficulties[0];
            Assert.False(calm.RandomBoss);
            Assert.Same(calm.boss, calm.PickBoss(calm.boss));
            var listed = Db.difficulties.Find(d => d.bosses.Contains(vulture) && d.bosses.Contains(teeth));
            var seen = new HashSet<EnemyConfig>();
            for (int i = 0; i < 40; i++)
            {
                Assert.Same(teeth, listed.PickBoss(vulture));
                seen.Add(listed.PickBoss(null));
            }
            Assert.Equal(2, seen.Count);
            var single = ScriptableObject.CreateInstance<DifficultyConfig>();
            single.bosses.Add(vulture);
            Assert.Same(vulture, single.PickBoss(vulture));
        }
    }
}
