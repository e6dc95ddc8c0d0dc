/*
 * Tests that weapons and companion items placed on the backpack grid deal the expected damage,
 * status effects and stat credit in runs driven through Session. Each test builds a new game with
 * Fresh or With, places items with Put, starts a run with Start, spawns stunned crawlers with Foes
 * or Ring, then advances time with Step or Play. It then reads enemy health, stacks and
 * RunController state. Fresh has to come before Put and Start, because it swaps in the empty data
 * folder and profile that both of them use.
 */
using System.Collections.Generic;
using System.Linq;
using Teeth.Host;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

namespace Teeth.Tests
{
    // Weapons and companions built from the backpack grid, in runs played through the host's scene.
    public class WeaponTests
    {
        // A new game with every cell open and nothing on the grid.
        static void Fresh()
        {
            // TestData.Fresh points TEETH_DATA_DIR at a new temp folder and opens slot 1, so the
            // profile edits below land on an empty save every time.
            TestData.Fresh();
            Profile.Data.controlsTaught = true;
            Backpack.OpenAll();
            // Takes every item the new profile owns off the grid, so the grid holds only what Put
            // places afterwards and a single placed item is weapons[0].
            foreach (ItemData d in Profile.Data.items) d.onGrid = false;
            // Seeding UnityEngine.Random makes the random rolls in the run repeat from one
            // execution of the test to the next.
            Random.InitState(7);
        }

        /// <summary>
        /// Adds the item at the given level and asserts it fits at cell (x, y) with rotation rot,
        /// so a bad layout fails the test here rather than leaving the run short a weapon.
        /// </summary>
        static ItemData Put(string id, int x, int y, int rot = 0, int level = 1)
        {
            ItemData d = Profile.AddItem(id, level);
            Assert.True(Backpack.Place(d, x, y, rot));
            return d;
        }

        // The hero can take any number of blows, so a run lasts as long as a test needs.
        static Session Start()
        {
            // TestData.Run zeroes the arena's obstacles and remains only while the Session is
            // built and stepped once, then restores them in finally, so the config is unchanged
            // even if that throws.
            Session s = TestData.Run();
            s.Run.Player.hearts = 99;
            return s;
        }

        /// <summary>
        /// One item at cell (0, 0) on an otherwise empty grid, so tests built on this read that
        /// item as weapons[0] and Stats.bySource[0].
        /// </summary>
        static Session With(string id)
        {
            Fresh();
            Put(id, 0, 0);
            return Start();
        }

        // Tough stunned crawlers at these offsets from the hero.
        static List<Enemy> Foes(Session s, params Vector2[] at)
        {
            RunController run = s.Run;
            return at.Select(p =>
            {
                // Each crawler appears at the hero's position plus its offset, with 100 passed to
                // Spawn, and a stun of 99 so it stays put through the test.
                Enemy e = run.Enemies.Spawn(run.Db.Enemy("crawler"), run.Player.pos + p, 100f);
                e.stun = 99f;
                return e;
            }).ToList();
        }

        /// <summary>
        /// Spreads n offsets evenly on a circle of radius r: with n = 8, i = 0..7 gives angles 0,
        /// 45, ..., 315 degrees, each Geo.Dir direction scaled by r.
        /// </summary>
        static List<Enemy> Ring(Session s, float r, int n = 8)
            => Foes(s, Enumerable.Range(0, n).Select(i => Geo.Dir(i * 360f / n) * r).ToArray());

        /// <summary>
        /// Measured from maxHp, so it counts harm from any source: direct hits, poison and burn
        /// ticks, death bursts or a charmed monster's bite.
        /// </summary>
        static float Lost(Enemy e) => e.maxHp - e.hp;

        // Hits in the first second, each at the weapon's level damage; the standing lance thrusts at half.
        [Theory]
        [InlineData("knife", 2f)]
        [InlineData("arrow", 1f)]
        [InlineData("knuckles", 3f)]
        [InlineData("claws", 6f)]
        [InlineData("scythe", 8f)]
        [InlineData("spin_knife", 2f)]
        [InlineData("lance", CavalryLanceWeapon.StandFactor)]
        public void EachWeaponHurtsEnemiesAndIsCredited(string id, float hits)
        {
            Session s = With(id);
            List<Enemy> foes = Ring(s, 1.2f);
            s.Play(1f);
            float dealt = foes.Sum(Lost);
            WeaponStat stat = s.Run.Stats.bySource[0];
            Assert.Equal(id, stat.id);
            // The expected total is hits times the level damage: claws with Damage d must take 6d
            // off the ring. Checking stat.damage against the same sum proves every point was
            // credited to this weapon.
            Assert.Equal(hits * s.Run.Weapons.weapons[0].Damage, dealt, 3);
            Assert.Equal(dealt, stat.damage, 3);
        }

        [Fact]
        public void HungryBladeDrainsTheMawAndKillsGiveTimeBack()
        {
            Session s = With("hungry_blade");
            RunController run = s.Run;
            Enemy e = Ring(s, 1.2f, 1)[0];
            s.Step();                                               // the enemy joins the grid
            float t = run.Vortex.T;
            s.Step();
            Assert.True(Lost(e) > 0f);
            // Over one Step the maw's timer falls by one Session.Frame of ordinary running plus
            // the blade's drain, which equals the item's duration value.
            Assert.Equal(t - run.Db.Item("hungry_blade").duration - Session.Frame, run.Vortex.T, 3);
            var kill = new KillInfo { enemy = e };
            // ApplyKill with weapon index 0 is expected to write the blade's refund into the
            // KillInfo's bonusSeconds.
            run.Weapons.ApplyKill(0, kill);
            Assert.Equal(HungryBladeWeapon.KillRefund, kill.bonusSeconds);
        }

        [Fact]
        public void StaticPulseHitsSlowsAndCharges()
        {
            Session s = With("static");
            s.Run.Vortex.Freeze();                                  // the ring, and so the flat bonus, holds
            List<Enemy> foes = Ring(s, 1.2f);
            s.Play(0.5f);
            WeaponInstance w = s.Run.Weapons.weapons[0];
            // Each enemy the wave has caught weakens the next hit by 15%, to 5%: 1 + 0.85 + ... + 0.1 + 0.05.
            Assert.Equal((w.Damage + w.behaviour.FlatDamageBonus(s.Run, w)) * 3.9f, foes.Sum(Lost), 3);
            Assert.All(foes, e => Assert.True(e.slowTime > 0f && e.chargeStacks > 0));
        }

        [Fact]
        public void BlowpipePoisons()
        {
            Session s = With("blowpipe");
            Enemy e = Ring(s, 1.2f, 1)[0];
            s.Play(0.5f);
            // Half a second yields one dart, and poisonSource 0 matches the weapon index that
            // Stats.bySource uses.
            Assert.Equal(1, e.poisonStacks);
            Assert.Equal(0, e.poisonSource);
        }

        [Fact]
        public void PurseSpendsGoldOnEachThrow()
        {
            Session s = With("purse");
            s.Run.Loot.gold = 3;
            Enemy e = Ring(s, 1.2f, 1)[0];
            s.Play(0.5f);
            // With 3 gold at the start, half a second of play must leave 2, so exactly one throw
            // was paid for.
            Assert.Equal(2, s.Run.Loot.gold);
            Assert.True(Lost(e) > 0f);
        }

        [Fact]
        public void LovePactArrowsHurtAndCharmedMonstersFightForTheHero()
        {
            Session s = With("love_pact");
            RunController run = s.Run;
            WeaponInstance w = run.Weapons.weapons[0];
            List<Enemy> foes = Ring(s, 2.5f);
            s.Play(1.5f);
            Assert.True(foes.Sum(Lost) > 0f);                       // the cupid's arrows

            Enemy pet = foes[0];
            // Hits up to 60 times until the charm lands. The cap keeps the loop finite, so a charm
            // that never lands fails the assert below instead of hanging.
            for (int i = 0; i < 60 && !pet.Charmed; i++) run.Weapons.Hit(w, pet, new AttackInfo(), pet.pos, 1f);
            Assert.True(pet.Charmed);
            float hp = pet.hp;
            run.Weapons.Hit(w, pet, new AttackInfo(), pet.pos, 1f);
            Assert.Equal(hp, pet.hp);                               // weapons leave the charmed alone
            pet.stun = 0f;
            w.timer = 99f;                                          // the cupid holds its fire
            // Spawned 0.9 to the right of the pet with 0.1 passed to Spawn so a single bite kills
            // it; the pet's stun was cleared just above so it can act.
            Enemy prey = run.Enemies.Spawn(run.Db.Enemy("crawler"), pet.pos + new Vector2(0.9f, 0f), 0.1f);
            prey.stun = 99f;
            int minionKills = run.Loot.minionKills;
            s.Play(0.5f);                                           // one bite: pooled bodies come back as others
            // The kill by the charmed pet must be counted as exactly one minion kill.
            Assert.Equal(minionKills + 1, run.Loot.minionKills);
        }

        [Fact]
        public void MedBagFlaskGivesRageOrLightnessForItsSpell()
        {
            Session s = With("med_bag");
            RunController run = s.Run;
            // A zero timer makes the bag throw at once, within the 0.6 seconds played.
            run.Weapons.weapons[0].timer = 0f;
            s.Play(0.6f);
            WeaponRunner r = run.Weapons;
            // XOR demands exactly one of the two effects, never both or neither.
            Assert.True(r.rageTime > 0f ^ r.lightnessTime > 0f);
            Assert.Equal(r.rageTime > 0f ? 1.3f : 1f, WeaponInstance.RageHaste, 3);
            Assert.Equal(r.lightnessTime > 0f ? 1.25f : 1f, run.Player.weaponSpeed, 3);
            // Playing for the med bag's level-1 value must let either effect lapse, returning both
            // multipliers to 1.
            s.Play(run.Db.Item("med_bag").ValueAtLevel(1));
            Assert.Equal((1f, 1f), (WeaponInstance.RageHaste, run.Player.weaponSpeed));
        }

        // A line of five 2.8 apart in a full ring: out of a plain bolt's jump, inside the wired one's.
        [Fact]
        public void CopperWireBoltJumpsFartherAndMoreOften()
        {
            Fresh();
            Put("static", 0, 0);
            Put("copper_wire", 3, 0);
            Session s = Start();
            WeaponInstance w = s.Run.Weapons.weapons[0];
            w.timer = 99f;
            s.Run.Vortex.AddTime(30f);
            // Five foes at x = 1.5 with y = -5.6, -2.8, 0, 2.8 and 5.6, matching the spacing
            // described above.
            List<Enemy> line = Foes(s, Enumerable.Range(-2, 5).Select(i => new Vector2(1.5f, 2.8f * i)).ToArray());
            s.Step();
            // Charging the first foe straight to Lightning.Threshold fires the bolt there, since
            // the static's own timer was pushed to 99.
            Lightning.Charge(s.Run, w, line[0], Lightning.Threshold);
            // The bolt strikes its start, the plain number of jumps and one extra jump from the
            // wire.
            Assert.Equal(1 + Lightning.Jumps + 1, line.Count(e => Lost(e) > 0f));
            Assert.Equal(2f, Lost(line[0]), 3);                     // lightning power: two items of level I
            Assert.Equal(2f * Lightning.JumpFalloff, Lost(line[1]), 3);
        }

        [Fact]
        public void SuperconductorBoltJumpsFreeAndBitesHarderOnFrost()
        {
            Fresh();
            Put("static", 0, 0);
            Put("superconductor", 3, 0);
            Session s = Start();
            WeaponInstance w = s.Run.Weapons.weapons[0];
            w.timer = 99f;
            s.Run.Vortex.AddTime(30f);
            List<Enemy> line = Foes(s, new Vector2(0f, -1.5f), new Vector2(0f, -3f), new Vector2(0f, -4.5f));
            // Four points of frost on the middle foe, below the five that freeze in the last test.
            line[1].Chill(4, 1f);
            s.Step();
            Lightning.Charge(s.Run, w, line[0], Lightning.Threshold);
            Assert.Equal(2f, Lost(line[0]), 3);
            Assert.Equal(2f * (1f + 0.03f * 4), Lost(line[1]), 3);  // a free jump keeps full strength
            Assert.Equal(2f * Lightning.JumpFalloff, Lost(line[2]), 3);
            // Charged on to ten: the overload strikes three times and spends every charge.
            float before = Lost(line[2]);
            Lightning.Charge(s.Run, w, line[2], Enemy.MaxChargeStacks);
            Assert.Equal(2f * Lightning.OverloadFactor, Lost(line[2]) - before, 3);
            Assert.Equal(0, line[2].chargeStacks);
        }

        // Knife A and B held by brackets; wires of level I and II on A; a superconductor on B whose
        // mirror phantom touches the knuckles C.
        [Fact]
        public void LinksComeBridgedMirroredAndShadowed()
        {
            Fresh();
            ItemData a = Put("knife", 0, 0), b = Put("knife", 3, 0), c = Put("knuckles", 5, 2, 1);
            Put("brackets", 1, 0);
            Put("copper_wire", 0, 2);
            Put("copper_wire", 1, 1, 0, 2);
            Put("superconductor", 4, 1);
            Put("mirror", 4, 2);
            Session s = Start();
            // Finds a weapon by the uid of the item it was built from, since grid order does not
            // decide weapon order here.
            WeaponInstance W(ItemData d) => s.Run.Weapons.weapons.Single(x => x.uid == d.uid);
            Assert.Equal(0.015f, W(a).superconductPerFrost, 4);    // bridged at the brackets' 0.5
            Assert.Equal(0.03f, W(b).superconductPerFrost, 4);
            Assert.Equal(0.75f, W(a).lightningRadiusBonus, 3);     // the level II wire wins
            Assert.Equal(2, W(a).companions.Single(l => l.config.id == "copper_wire").level);
            Assert.Single(W(b).companions, l => l.config.id == "copper_wire");
            CompanionLink ghost = W(c).companions.Single();
            // The mirror phantom shows up as a link with a negative uid and half efficiency.
            Assert.True(ghost.uid < 0 && ghost.efficiency == 0.5f);
            // The phantom's half efficiency halves the superconductor's 0.03 per frost to 0.015 on
            // the knuckles.
            Assert.Equal(0.015f, W(c).superconductPerFrost, 4);
            Assert.Equal(2f + 1f, s.Run.Weapons.LightningPower);    // the wire II and the superconductor, not its phantom
        }

        [Fact]
        public void LonerKeepsOneWeaponThroughARebuild()
        {
            TestData.Fresh();
            Profile.Data.controlsTaught = Profile.Data.vowsUnlocked = true;
            // Picks the loner challenge before the run starts, so Start builds its weapons under
            // that rule.
            Profile.SelectChallenge(GameDatabase.I.Challenge("loner"));
            Session s = Start();
            RunController run = s.Run;
            WeaponInstance only = Assert.Single(run.Weapons.weapons);
            Assert.Equal(run.LonerUid, only.uid);
            // A rebuild must keep the same single weapon, matched by uid.
            run.DebugRebuildWeapons();
            Assert.Equal(only.uid, Assert.Single(run.Weapons.weapons).uid);
        }

        [Fact]
        public void StartingWeaponsKillForSoulsAndGoldAndTheResultsCreditEach()
        {
            // Uses TestData.Fresh rather than the local Fresh, so the new profile's starting items
            // stay on the grid as the weapons under test.
            TestData.Fresh();
            Profile.Data.controlsTaught = true;
            Random.InitState(3);
            Session s = Start();
            RunController run = s.Run;
            s.Play(6f);
            foreach (Vector2 at in new[] { new Vector2(-1f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f) })
                run.Enemies.Spawn(run.Db.Enemy("crawler"), run.Player.pos + at, 1f);   // falls within reach of the drops
            s.Play(2f);
            int kills = run.Loot.kills.Values.Sum();
            // On failure the message prints kills, souls and gold, showing which one stayed at
            // zero.
            Assert.True(kills > 0 && run.Loot.souls > 0 && run.Loot.gold > 0, $"{kills} {run.Loot.souls} {run.Loot.gold}");
            // Abandoning ends the run and fills the results screen that is read below.
            run.Abandon();
            List<string> shown = Session.VisibleTexts(s.Results.rootVisualElement);
            Assert.Contains(Loc.T("Оружие"), shown);
            foreach (WeaponStat stat in run.Stats.All)
            {
                int i = shown.IndexOf(stat.name + " " + ItemShapeElement.LevelText(stat.level));
                // Each weapon's row shows its name with the level text, and its kill count sits
                // two texts further on.
                Assert.Equal(stat.kills.ToString(), shown[i + 2]);
            }
            // Per-weapon kills must add up to the loot's total, so each kill was credited to
            // exactly one weapon.
            Assert.Equal(kills, run.Stats.All.Sum(x => x.kills));
        }

        // Poison bites by its power (the blowpipe's level); burn by fire power, which no item holds.
        [Fact]
        public void BurnAndPoisonTickAndSpreadAtDeath()
        {
            Session s = With("blowpipe");
            RunController run = s.Run;
            // Pushing the timer to 99 keeps the blowpipe from adding stacks, so only the stacks
            // set below tick.
            run.Weapons.weapons[0].timer = 99f;
            // The two foes stand 0.8 apart, near enough for the death spread to reach b.
            List<Enemy> two = Foes(s, new Vector2(3f, 0f), new Vector2(3.8f, 0f));
            Enemy a = two[0], b = two[1];
            a.Poison(4, 0);
            a.Ignite(4, 0);
            s.Play(1.05f);
            // In 1.05 seconds the burn falls from 4 stacks to 3, one tick.
            Assert.Equal(3, a.burnStacks);
            Assert.Equal(2 * 4 * 0.5f, Lost(a), 3);
            Assert.Equal(Lost(a), run.Stats.bySource[0].damage, 3);
            // Source -1 is not a weapon index, so this killing blow adds nothing to the blowpipe's
            // credited damage.
            run.Enemies.Damage(a, new DamageInfo { amount = 9999f, source = -1, from = a.pos });
            // At a's death, b picks up 2 poison stacks and 1 burn stack.
            Assert.Equal((2, 1), (b.poisonStacks, b.burnStacks));
            Assert.Equal(4 * 3f, Lost(b), 3);                      // the poison's death burst
        }

        [Fact]
        public void HitsScaleByFrostFreezeCritsAndShrine()
        {
            Session s = With("knife");
            RunController run = s.Run;
            WeaponInstance w = run.Weapons.weapons[0];
            // The timer keeps the knife from attacking, so only the manual Hit calls below land.
            w.timer = 99f;
            List<Enemy> foes = Foes(s, new Vector2(3f, 0f), new Vector2(3f, 1f), new Vector2(3f, 2f), new Vector2(3f, 3f));
            foes[0].Chill(4, 1f);
            foes[1].Chill(5, 1f);
            // Four frost leaves the first foe unfrozen, while five freezes the second.
            Assert.True(foes[0].freeze <= 0f && foes[1].freeze > 0f);
            foreach (Enemy x in foes.Take(2)) run.Weapons.Hit(w, x, new AttackInfo(), x.pos, 1f);
            float plain = Lost(foes[0]);
            Assert.Equal(w.Damage, plain, 3);
            Assert.Equal(plain * (1f + Enemy.FrozenDamageBonus), Lost(foes[1]), 3);
            w.critChance = 1f;
            run.Weapons.Hit(w, foes[2], new AttackInfo { scale = 0.5f }, foes[2].pos, 0.5f);
            // A crit chance of 1 forces the crit. The attack scale of 0.5 and the hit factor of
            // 0.5 give 0.25 of plain damage, and the crit multiplies that by 1 + critMultiplier.
            Assert.Equal(plain * 0.25f * (1f + w.critMultiplier), Lost(foes[2]), 3);
            // Crit is switched off again, so the last hit shows the shrine alone: a bonus of 0.2
            // makes it 1.2 times plain.
            w.critChance = 0f;
            run.Weapons.shrineDamage = 0.2f;
            run.Weapons.Hit(w, foes[3], new AttackInfo(), foes[3].pos, 1f);
            Assert.Equal(plain * 1.2f, Lost(foes[3]), 3);
        }
    }
}
