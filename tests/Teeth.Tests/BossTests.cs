/*
 * Plays seeded runs through the test host and checks the boss fight, the final victory, endless
 * stages and two offering creatures, the chest runner and the pixie. The Runs helpers are shared
 * by the other test classes. Start resets the profile, applies the vows and any setup, seeds
 * Unity's random generator and starts a run. ToBoss, Until, Walk and Texts then move that
 * session's clock, wait on conditions, steer the hero with held keys and read the UI. Each test
 * builds its own session from a fresh profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Teeth.Tests
{
    // Runs from the host with a new profile set up for the test.
    internal static class Runs
    {
        // Vows worth 10 oaths that leave the boss, the hearts and the shots' reach alone: the final tier.
        public static readonly string[] TenOaths =
            { "enemy_hp", "maw_speed", "enemy_speed", "night", "kill_time", "spawn_rate", "extra_elites", "death_blast", "rotten_ground", "dash_cooldown" };

        /// <summary>
        /// Order matters here. Fresh resets the profile before anything is changed. The setup
        /// callback runs after the vows are added, so it can override them. The seed is set just
        /// before the run starts, so spawns repeat for a given seed. vowsUnlocked is true only when
        /// at least one vow is passed.
        /// </summary>
        public static Session Start(int seed = 1, Action<SaveData> setup = null, params string[] vows)
        {
            TestData.Fresh();
            SaveData d = Profile.Data;
            d.tutorialOff = true;
            d.vowsUnlocked = vows.Length > 0;
            d.vows.AddRange(vows);
            setup?.Invoke(d);
            UnityEngine.Random.InitState(seed);
            return TestData.Run();
        }

        /// <summary>
        /// Jumps the run clock to the spawner's boss time and steps once so the boss exists before
        /// it is read back.
        /// </summary>
        public static Enemy ToBoss(Session s)
        {
            ((IDebugHost)s.Run).SkipTo(s.Run.Spawner.BossTime);
            s.Step();
            return s.Run.Boss;
        }

        /// <summary>
        /// Steps one Session.Frame at a time until done() holds or the time runs out, then asserts
        /// done(), so a timeout fails the test. With seconds of 0 it only checks done() once,
        /// without stepping.
        /// </summary>
        public static void Until(Session s, Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds && !done(); t += Session.Frame) { s.Step(); }
            Assert.True(done());
        }

        /// <summary>
        /// Joins every visible text with " | ", so a Contains check can match a substring anywhere
        /// in the document.
        /// </summary>
        public static string Texts(UnityEngine.UIElements.UIDocument doc) => string.Join(" | ", Session.VisibleTexts(doc.rootVisualElement));

        // Holds the keys nearest to a heading (eight ways), or lets them all go.
        public static void Walk(Session s, Vector2 dir)
        {
            // All four keys are released first so the previous heading never lingers; Vector2.zero
            // leaves them all up. For example, (0.7, 0.7) holds D and W, while (1, 0) holds only
            // D.
            foreach (Key k in new[] { Key.W, Key.A, Key.S, Key.D }) { s.Release(k); }
            if (dir.x > 0.38f) { s.Press(Key.D); }
            if (dir.x < -0.38f) { s.Press(Key.A); }
            if (dir.y > 0.38f) { s.Press(Key.W); }
            if (dir.y < -0.38f) { s.Press(Key.S); }
        }
    }

    public class BossTests
    {
        [Fact]
        public void BossComesShrinksTheRingGivesTimeForMinionsAndFallsToWeapons()
        {
            Session s = Runs.Start();
            RunController run = s.Run;
            Enemy boss = Runs.ToBoss(s);
            Assert.True(run.BossPhase);
            Assert.Equal(run.Difficulty.boss, boss.cfg);
            Assert.Contains(boss.cfg.Name, Runs.Texts(s.Hud));
            // Plenty of hearts keeps the hero alive while the test waits on the boss.
            run.Player.hearts = 99;
            // The radius is read right after the boss arrives, so the later check shows the ring
            // kept shrinking during the boss phase.
            float radius = run.Vortex.Radius;
            // Below half health it summons from its pool around itself; each minion killed gives time back.
            boss.hp = boss.maxHp * 0.4f;
            // Waits up to three summon intervals for any live non-boss enemy to appear.
            Runs.Until(s, () => run.Enemies.Active.Any(e => e.alive && !e.cfg.boss), boss.cfg.summonInterval * 3f);
            Assert.True(run.Vortex.Radius < radius);
            Enemy minion = run.Enemies.Active.First(e => e.alive && !e.cfg.boss);
            Assert.Contains(minion.cfg, boss.cfg.summonPool);
            Assert.True(run.Vortex.Inside(minion.pos, 0f));
            float left = run.BossTimeLeft;
            // 1e6 damage kills the minion outright; the kill should add exactly the vortex's
            // bossKillTime to the time left, checked to 3 decimals.
            run.Enemies.Damage(minion, new DamageInfo { amount = 1e6f, source = -1, from = minion.pos });
            Assert.Equal(left + run.Db.vortex.bossKillTime, run.BossTimeLeft, 3);

            // With the other minions gone, the only kill the weapons can make is the boss.
            foreach (Enemy e in run.Enemies.Active.Where(e => !e.cfg.boss)) { run.Enemies.Despawn(e); }
            // The weapon kill total is taken before the boss is weakened, so the only new kill can
            // be the boss.
            int kills = run.Stats.All.Sum(w => w.kills);
            boss.hp = 10f;
            // At 10 hp the weapons should finish the boss and the run reach its results within 8
            // s.
            Runs.Until(s, () => run.Phase == RunPhase.Results, 8f);
            Assert.Equal(kills + 1, run.Stats.All.Sum(w => w.kills));
            Assert.Contains(Loc.T("Босс повержен"), Runs.Texts(s.Results));
            // The first victory opens the vows and lifts the archetype's oath cap.
            Assert.Contains(Loc.T("У Врат открылись обеты"), Runs.Texts(s.Results));
            Assert.Contains(Loc.F("Новый предел клятв: {0}", Profile.OathCap(Archetypes.Current)), Runs.Texts(s.Results));
            // After the fresh profile this run is checked as the record at index 0.
            Assert.Equal(RunOutcome.BossKilled, RunHistory.Records[0].Outcome);
        }

        // The vulture's swoop and dive: a still hero is hit, one who dashes off the telegraph is not.
        [Fact]
        public void VultureHurtsTheStillHeroAndMissesTheOneWhoDashesAway()
        {
            int seen = 0;
            // Bit 1 marks a dodged swoop and bit 2 a dodged dive. The seeds 1 to 39 are tried
            // until both bits are set.
            for (int seed = 1; seen != 3 && seed < 40; seed++)
            {
                foreach (bool dodge in new[] { false, true })
                {
                    // For each seed the still pass runs first, then the dodging pass, each in its
                    // own session with the same seed.
                    Session s = Runs.Start(seed);
                    Enemy boss = Runs.ToBoss(s);
                    Player hero = s.Run.Player;
                    // The first nonzero boss state within 3 s is taken as the attack.
                    Runs.Until(s, () => boss.state != 0, 3f);
                    int attack = boss.state;
                    // State 3 is not tested, and an attack already covered by a dodge is skipped.
                    // Either case leaves both passes of this seed.
                    if (attack == 3 || (seen & (attack == 1 ? 1 : 2)) != 0) { break; }
                    // The hero still has the starting 2 hearts when the attack begins.
                    Assert.Equal(2, hero.hearts);
                    if (dodge)
                    {
                        // Off the swoop's line, or away from the dive's circle.
                        Vector2 away = attack == 1 ? new Vector2(-boss.v0.y, boss.v0.x) : (hero.pos - boss.v1).normalized;
                        Runs.Walk(s, away);
                        s.Tap(Key.Space);
                        // The dash plays for 0.3 s, then the keys are released so the hero stands
                        // still again.
                        s.Play(0.3f);
                        Runs.Walk(s, Vector2.zero);
                    }
                    var sides = new HashSet<int>();
                    // The dive waits for state 5. The swoop collects tooth sides every step until
                    // the boss is back in state 0, then plays 1 s more so late hits can land.
                    if (attack == 4) { Runs.Until(s, () => boss.state == 5, 2f); }
                    else { Runs.Until(s, () => { sides.UnionWith(ToothSides(boss)); return boss.state == 0; }, 3f); s.Play(1f); }
                    Assert.True(dodge ? hero.hearts == 2 : hero.hearts < 2);
                    // Teeth must appear on both sides of the line.
                    if (attack == 1) { Assert.Equal(new[] { -1, 1 }, sides.OrderBy(x => x)); }   // the swoop's teeth zigzag
                    if (dodge) { seen |= attack == 1 ? 1 : 2; }
                }
            }
            // Fails if the 39 seeds never yielded a dodged swoop and a dodged dive.
            Assert.Equal(3, seen);
        }

        // The sides of the swoop's line on which its teeth are telegraphed, 0.6 off it.
        static IEnumerable<int> ToothSides(Enemy boss) =>
            UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None)
                .Where(r => r.sprite == Shapes.RingThin && r.gameObject.activeSelf)
                .Select(r => Vector2.Dot((Vector2)r.transform.position - boss.v1, new Vector2(-boss.v0.y, boss.v0.x)))
                .Where(d => Mathf.Abs(Mathf.Abs(d) - 0.6f) < 0.01f).Select(d => Math.Sign(d));

        [Fact]
        public void FinalVictoryShowsTheFinalPhraseAndOpensTheWall()
        {
            // The ten vows make the run's difficulty the final tier, which the next check
            // confirms.
            Session s = Runs.Start(1, null, Runs.TenOaths);
            RunController run = s.Run;
            Assert.True(run.Difficulty.isFinal);
            Enemy boss = Runs.ToBoss(s);
            run.Player.hearts = 99;
            // The camera size before the kill; after victory it must have widened by more than 5
            // units.
            float view = s.Camera.orthographicSize;
            boss.hp = 10f;
            Runs.Until(s, () => run.Phase == RunPhase.Victory, 5f);
            s.Play(4f);
            Assert.Contains(Loc.T(run.Db.phrases.finalPhrase), Runs.Texts(s.Hud));
            Assert.True(s.Camera.orthographicSize > view + 5f);
            // Four seconds in, the run still holds in Victory; results follow within 6 more
            // seconds.
            Assert.Equal(RunPhase.Victory, run.Phase);
            Runs.Until(s, () => run.Phase == RunPhase.Results, 6f);
            Assert.Contains(Loc.T("Бездна пройдена"), Runs.Texts(s.Results));
            Assert.True(RunHistory.Records[0].finalVictory);
            Assert.True(Profile.Data.endlessUnlocked);
        }

        [Fact]
        public void EndlessStagesFollowTheBossAndTheRunIsRecorded()
        {
            // Seven of the ten vows, with endless both unlocked and selected in setup.
            Session s = Runs.Start(1, d => { d.endlessUnlocked = d.endlessSelected = true; }, Runs.TenOaths.Take(7).ToArray());
            RunController run = s.Run;
            Assert.NotNull(run.Endless);
            Enemy boss = Runs.ToBoss(s);
            Assert.Equal("boss_vulture", boss.cfg.id);
            run.Player.hearts = 99;
            // Dividing out the stage factor leaves the rest of the hp multiplier, to which the
            // stage-1 scaling is compared below.
            float hpMultiplier = run.CurrentHpMultiplier / run.Spawner.StageHp;
            boss.hp = 10f;
            // Killing the first boss moves the run to endless stage 1 rather than to results.
            Runs.Until(s, () => run.EndlessStage == 1, 5f);
            Assert.Equal(RunPhase.Playing, run.Phase);
            Assert.False(run.BossPhase);
            Assert.Equal(run.Endless.EnemyHp(1), run.Spawner.StageHp);
            Assert.Contains(run.Endless.finalBoss.Name, Runs.Texts(s.Hud));
            s.Play(2f);
            Enemy crawler = run.Enemies.Active.First(e => e.cfg.id == "crawler");
            // A crawler's max hp must exceed its base hp times that multiplier times 2, with 1%
            // slack. With hp 10 and a multiplier of 1.5, it must be above 29.7.
            Assert.True(crawler.maxHp > crawler.cfg.hp * hpMultiplier * 2f * 0.99f);
            // Every second stage is the final boss.
            Assert.Equal(run.Endless.finalBoss, Runs.ToBoss(s).cfg);
            run.Abandon();
            // One step after abandoning lets the results screen show.
            s.Step();
            Assert.Contains(Loc.F("Бесконечный путь: боссов {0} за {1}", 1, ""), Runs.Texts(s.Results));
            Assert.Equal(1, Profile.Data.endlessBestBosses);
            // The endless board file must hold the boss count and the vow ids.
            string board = File.ReadAllText(EndlessBoard.FilePath);
            Assert.Contains("\"bosses\": 1", board);
            Assert.Contains(run.Vows.Ids, board);
        }

        [Fact]
        public void ChestRunnerFleesDropsAChestWhenKilledAndBurrowsAwayOtherwise()
        {
            Session s = Runs.Start();
            ((IDebugHost)s.Run).SkipTo(20f);
            s.Step();
            Assert.DoesNotContain(s.Run.Enemies.Active, e => e.cfg.id == OfferingUnlock.ChestRunner);

            // With offering 30, exactly one chest runner is expected by the same time.
            s = Runs.Start(1, d => d.offering = 30);
            RunController run = s.Run;
            run.Player.hearts = 99;
            ((IDebugHost)run).SkipTo(20f);
            s.Step();
            Enemy runner = run.Enemies.Active.Single(e => e.cfg.id == OfferingUnlock.ChestRunner);
            s.Play(2f);
            // After 2 s the runner is still inside the ring and more than 2 units from the hero.
            Assert.True(run.Vortex.Inside(runner.pos, 0f));
            Assert.True((runner.pos - run.Player.pos).magnitude > 2f);
            Vector2 at = runner.pos;
            EnemyConfig cfg = runner.cfg;
            run.Enemies.Damage(runner, new DamageInfo { amount = 1e6f, source = -1, from = at });
            s.Play(1f);
            ChestObject chest = Assert.Single(run.Objects.OfType<ChestObject>());
            // The chest lands within chestDropRadius of where the runner died.
            Assert.True((chest.pos - at).magnitude <= cfg.chestDropRadius);

            // Enemies are pooled: the serial tells this one from a later life of the same object.
            Enemy other = run.Enemies.Spawn(cfg, run.Player.pos + new Vector2(2f, 0f), 1f);
            int serial = other.serial;
            // Filling the ring's time to its cap; the run is checked to still be playing after the
            // flee time.
            run.Vortex.AddTime(run.Db.vortex.timeCap);
            s.Play(cfg.fleeTime + 0.1f);
            Assert.Equal(RunPhase.Playing, run.Phase);
            // Passes if the runner is dead, or if its pooled object now belongs to a later spawn
            // with a different serial.
            Assert.False(other.alive && other.serial == serial);
            // A runner that burrows away leaves no second chest.
            Assert.Single(run.Objects.OfType<ChestObject>());
        }

        [Fact]
        public void PixieLeavesACircleWhereWeaponsHitHarderAndFaster()
        {
            // Offering 30 brings a pixie by 40 s.
            Session s = Runs.Start(1, d => d.offering = 30);
            RunController run = s.Run;
            Player hero = run.Player;
            hero.hearts = 99;
            // The zone multipliers are static, so the finally block puts them back to 1 for the
            // tests that follow.
            try
            {
                ((IDebugHost)run).SkipTo(40f);
                s.Step();
                EnemyConfig cfg = run.Db.Enemy(OfferingUnlock.Pixie);
                Enemy pixie = run.Enemies.Active.Single(e => e.cfg == cfg);
                run.Enemies.Damage(pixie, new DamageInfo { amount = 1e6f, source = -1, from = pixie.pos });
                PixieZone zone = Assert.Single(run.Objects.OfType<PixieZone>());
                WeaponInstance knife = run.Weapons.weapons.First(w => w.Config.id == "knife");
                float cooldown = knife.Cooldown;
                // Each call spawns a fresh brute far off at (20, 20) and returns the damage one
                // knife hit dealt to it.
                float Hit()
                {
                    Enemy dummy = run.Enemies.Spawn(run.Db.Enemy("brute"), new Vector2(20f, 20f), 10f, true);
                    run.Weapons.Hit(knife, dummy, new AttackInfo(), dummy.pos, 1f);
                    return dummy.maxHp - dummy.hp;
                }
                float plain = Hit();
                // Walks toward the zone until the hero is within 0.5 of its centre, then stops.
                Runs.Until(s, () => { Runs.Walk(s, (zone.pos - hero.pos).normalized); return (zone.pos - hero.pos).magnitude < 0.5f; }, 3f);
                Runs.Walk(s, Vector2.zero);
                s.Step();
                // Damage scales by 1 + buffZoneDamage, so a plain 4 with 0.5 becomes 6. The
                // cooldown divides by 1 + buffZoneHaste.
                Assert.Equal(plain * (1f + cfg.buffZoneDamage), Hit(), 2);
                Assert.Equal(cooldown / (1f + cfg.buffZoneHaste), knife.Cooldown, 3);
                // Once buffZoneTime passes, the zone is gone and both values return to plain.
                s.Play(cfg.buffZoneTime);
                Assert.False(zone.alive);
                Assert.Equal(cooldown, knife.Cooldown, 3);
                Assert.Equal(plain, Hit(), 2);
            }
            finally { WeaponInstance.ZoneHaste = PixieZone.Damage = 1f; }
        }
    }
}
