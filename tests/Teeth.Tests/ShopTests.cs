/*
 * Checks the shop's rules against the shared profile: restocking around locked offers, the lock
 * and its altar node, the two half-price purchases and the altar discount, sell prices, selling
 * what overflows storage after a run, and reroll pricing. Each test first resets the profile with
 * TestData.Fresh, then edits Profile.Data directly and calls Profile's methods. Every test
 * therefore depends on that reset, not on the tests run before it.
 */
using System.Collections.Generic;
using Teeth;
using Xunit;

namespace Teeth.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// A property, so it is read on every use: the tests see whatever object Profile.Data holds
        /// at that moment, including after TestData.Fresh or Profile.Load.
        /// </summary>
        static SaveData Data => Profile.Data;

        // Altar nodes: "pledge" ShopLock, "haggle" ShopReroll, "free_rerolls" one free reroll,
        // "discount" -10% buy price, "sell" +25% sell price.
        static List<ShopOffer> Shelves(params (string id, int level)[] offers)
        {
            // Changes the shop's offers in place and returns that same list, so the returned
            // shelves are the live offers, not a copy.
            Data.shop.Clear();
            foreach (var (id, level) in offers) Data.shop.Add(new ShopOffer { itemId = id, level = level });
            return Data.shop;
        }

        [Fact]
        public void RestockRefillsEveryShelfButTheLockedOnes()
        {
            // Fresh leaves three offers on the shelves; locking needs the pledge node, so the node
            // is added before the middle offer is locked.
            TestData.Fresh();
            Assert.Equal(3, Data.shop.Count);
            Data.altarNodes.Add("pledge");
            var old = new List<ShopOffer>(Data.shop);
            Profile.ToggleLock(old[1]);
            // Nonzero reroll counters, so the restock's reset to zero can be seen.
            Data.rerollStreak = 2;
            Data.freeRerollsUsed = 1;
            Profile.RestockShop();
            Assert.Equal(3, Data.shop.Count);
            // Unlocked shelves get new offer objects, while the locked offer keeps both its object
            // and its index.
            Assert.NotSame(old[0], Data.shop[0]);
            Assert.Same(old[1], Data.shop[1]);                    // kept on its shelf, still locked
            Assert.True(Data.shop[1].locked);
            Assert.NotSame(old[2], Data.shop[2]);
            Assert.Equal((0, 0), (Data.rerollStreak, Data.freeRerollsUsed));

            Data.gold = 1000;
            Assert.True(Profile.TryBuyOffer(Data.shop[1]));       // buying releases the lock
            Assert.False(Data.shop[1].locked);
            var sold = Data.shop[1];
            // The purchase released the lock, so the next restock replaces the sold offer too.
            Profile.RestockShop();
            Assert.NotSame(sold, Data.shop[1]);
        }

        [Fact]
        public void LockNeedsTheAltarNodeAndAnUnsoldOffer()
        {
            TestData.Fresh();
            var o = Data.shop[0];
            Profile.ToggleLock(o);
            Assert.False(o.locked);                               // no «Зарок» yet
            Data.altarNodes.Add("pledge");
            Profile.ToggleLock(o);
            Assert.True(o.locked);
            Profile.ToggleLock(o);
            Assert.False(o.locked);                               // released
            // Locked again before the node is removed, so the saved profile holds a locked offer
            // for the load to release.
            Profile.ToggleLock(o);
            Data.altarNodes.Remove("pledge");                     // a save without the node loads unlocked
            Profile.Save();
            Profile.Load();
            Assert.False(Data.shop[0].locked);

            Data.altarNodes.Add("pledge");
            Data.gold = 1000;
            // A sold offer can't be locked, even with the node present and gold to spare.
            var s = Data.shop[2];
            Assert.True(Profile.TryBuyOffer(s));
            Profile.ToggleLock(s);
            Assert.False(s.locked);
        }

        [Fact]
        public void FirstTwoPurchasesAreAtTheWelcomePrice()
        {
            TestData.Fresh();
            // Four lance offers, levels 1 and 2 twice, so welcome and full prices can be compared
            // on the same item.
            var shelves = Shelves(("lance", 1), ("lance", 2), ("lance", 1), ("lance", 2));
            Data.gold = 100;
            Assert.True(Profile.TryBuyOffer(shelves[0]));         // 30 → 15
            // 100 − 15 = 85: level 1 lists at 30, and the welcome price halves it.
            Assert.Equal(85, Data.gold);
            Assert.True(shelves[0].sold);
            // The bought item is appended at the end of items, off the grid.
            var bought = Data.items[Data.items.Count - 1];
            Assert.Equal(("lance", 1, false), (bought.id, bought.level, bought.onGrid));
            Assert.False(Profile.TryBuyOffer(shelves[0]));        // sold out
            Assert.True(Profile.TryBuyOffer(shelves[1]));         // 60 → 30
            // 85 − 30 = 55 after the second half-price buy; two recorded purchases end the welcome
            // price.
            Assert.Equal((55, 2), (Data.gold, Data.shopPurchases));
            Assert.False(Profile.WelcomeDiscount);
            Data.altarNodes.Add("discount");
            Assert.True(Profile.TryBuyOffer(shelves[2]));         // full price 30 - 10%
            // 55 − 27 = 28: the full price of 30, less 10%.
            Assert.Equal(28, Data.gold);
            Assert.False(Profile.TryBuyOffer(shelves[3]));        // 54 > 28
            Assert.Equal((28, false), (Data.gold, shelves[3].sold));

            int held = Data.items.Count;                          // bought in a sandbox: the item stays there
            // Inside the sandbox only the layout's knife is held, with uid 1, and the purchase
            // lands there as uid 2; afterwards the profile's item count is unchanged.
            var sandbox = Profile.WithSandbox("knife:1@0,0", () =>
            {
                Data.gold = 100;
                Assert.True(Profile.TryBuyOffer(new ShopOffer { itemId = "lance", level = 1 }));
                return Data.items.ConvertAll(d => (d.uid, d.id));
            });
            Assert.Equal(new[] { (1, "knife"), (2, "lance") }, sandbox);
            Assert.Equal(held, Data.items.Count);
        }

        [Fact]
        public void SellingPaysHalfTheLevelPricePlusTheAltarBonus()
        {
            TestData.Fresh();
            Data.gold = 0;
            var lance = Profile.AddItem("lance", 2);
            Profile.Sell(lance);                                  // 60 / 2
            Assert.Equal(30, Data.gold);
            // Selling removes the item from the profile.
            Assert.Null(Profile.FindItem(lance.uid));
            Data.altarNodes.Add("sell");
            // 15 × 1.25 is 18.75, which the price gives as 19.
            Assert.Equal(19, Profile.SellPrice(Profile.AddItem("lance", 1)));   // 15 × 1.25
        }

        [Fact]
        public void AfterARunWhatDoesNotFitInStorageIsSold()
        {
            TestData.Fresh();
            // One-cell purses fill every storage cell but one.
            for (int i = 0; i < Backpack.StorageCapacity - 1; i++) Profile.AddItem("purse", 1);
            var knife = Profile.AddItem("knife", 1);              // two cells: no room left for it
            var purse = Profile.AddItem("purse", 1);              // one cell: takes the last one
            Data.gold = 0;
            // Only the knife is sold: 15 / 2 is 7.5, paid as 8, while the purse keeps the last
            // cell.
            var names = Profile.SellOverflow(out int gold);
            Assert.Equal(new[] { knife.Config.Name }, names);
            Assert.Equal(8, gold);                                // 15 / 2
            Assert.Equal(8, Data.gold);
            Assert.Null(Profile.FindItem(knife.uid));
            Assert.Equal((7, 29), (purse.sx, purse.sy));

            Data.gold = 1000;                                     // storage is full: the shop won't sell
            var shelves = Shelves(("purse", 1));
            Assert.False(Profile.TryBuyOffer(shelves[0]));
            Assert.Equal(1000, Data.gold);
        }

        [Fact]
        public void RerollsAreFreeFirstThenPaidAtARisingPrice()
        {
            TestData.Fresh();
            Data.gold = 1000;
            Assert.False(Profile.TryRerollShop());                // no altar node
            Data.altarNodes.Add("free_rerolls");
            var old = Data.shop[0];
            // The free reroll replaces the offers, costs no gold, leaves the streak at 0 and uses
            // up the only free reroll.
            Assert.True(Profile.TryRerollShop());
            Assert.NotSame(old, Data.shop[0]);
            Assert.Equal((1000, 0, 0), (Data.gold, Data.rerollStreak, Profile.FreeRerolls));
            Assert.False(Profile.TryRerollShop());                // no paid node

            Data.altarNodes.Add("haggle");
            Assert.Equal(100, Profile.RerollPrice);               // 10% of the gold held
            Assert.True(Profile.TryRerollShop());
            Assert.Equal(150, Profile.RerollPrice);               // 15% of the 1000 held at the streak start
            Assert.True(Profile.TryRerollShop());
            // 1000 − 100 − 150 = 750 after two paid rerolls.
            Assert.Equal((750, 2), (Data.gold, Data.rerollStreak));
            // A third reroll would cost 20% of the 1000, more than the 150 left.
            Data.gold = 150;
            Assert.False(Profile.TryRerollShop());                // 200 due
            Profile.RestockShop();
            // The restock resets the streak and restores the free reroll; 10% of 150 is 15, raised
            // to the floor of 20.
            Assert.Equal((20, 1), (Profile.RerollPrice, Profile.FreeRerolls));   // new streak, at least 20
            Data.gold = 50000;
            // 10% of 50000 would be 5000, capped at 500.
            Assert.Equal(500, Profile.RerollPrice);               // at most 500
        }
    }
}
