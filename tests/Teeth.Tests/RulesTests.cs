/*
 * Checks that each challenge and each vow shapes a run as its rule says. Runs start through the
 * Runs helper, are stepped or played, and values are compared against the base config scaled by
 * each rule's factor. Challenge starts a run with a challenge id set and "night" passed on; the
 * vow tests pass arrays of vow ids instead. Light reads the intensity of the first global Light2D
 * in the scene, so rules that darken a run are checked through the lighting.
 */
using System.Linq;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Teeth.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// First throws when no global light exists, so a scene without one fails here rather than
        /// reading a default.
        /// </summary>
        private static float Light => Object.FindObjectsByType<Light2D>(FindObjectsSortMode.None).First(l => l.lightType == Light2D.LightType.Global).intensity;

        private static Session Challenge(string id)
        {
            // The player's vows do not count in a challenge.
            return Runs.Start(1, d => d.challenge = id, "night");
        }

        [Fact]
        public void EachChallengeRuleShapesItsRun()
        {
            Session s = Challenge("one_life");
            RunController run = s.Run;
            // one_life leaves a single heart.
            Assert.Equal(1, run.Player.hearts);
            // The challenge fixes the run's difficulty to its own tier.
            Assert.Equal(run.Challenge.tier, run.Difficulty);
            // 0.26 is this run's global light; the darkness and vow cases below expect it scaled
            // by 0.05 and 0.5.
            Assert.Equal(0.26f, Light, 3);
            // Hearts are raised so the run lives to the boss; the boss's hp is cut to 10 so the
            // fight ends fast, and Until waits up to 8 s for the results.
            run.Player.hearts = 99;
            Runs.ToBoss(s).hp = 10f;
            Runs.Until(s, () => run.Phase == RunPhase.Results, 8f);
            // A first clear shows its message on the results screen and marks the challenge done
            // in the profile.
            Assert.Contains(Loc.F("Испытание «{0}» пройдено впервые", run.Challenge.Name), Runs.Texts(s.Results));
            Assert.True(Profile.IsChallengeDone(run.Challenge));

            s = Challenge("no_dash");
            // no_dash gives zero charges, so Space starts nothing.
            Assert.Equal(0, s.Run.Player.maxDashes);
            s.Tap(Key.Space);
            Assert.False(s.Run.Player.Dashing);

            s = Challenge("darkness");
            run = s.Run;
            // darkness scales the light by 0.05: 0.26 * 0.05 = 0.013.
            Assert.Equal(0.26f * 0.05f, Light, 4);
            s.Play(3f);
            // Past the short reach of the light, enemies are black.
            Enemy far = run.Enemies.Active.First(e => (e.pos - run.Player.pos).magnitude > run.GloomFar);
            // Red, green and blue summing below 0.01 means the sprite is drawn almost black.
            Assert.True(far.body.sr.color.r + far.body.sr.color.g + far.body.sr.color.b < 0.01f);

            s = Challenge("sealed_magic");
            s.Play(1f);
            // Under sealed_magic, Fear fails on an enemy.
            Assert.False(s.Run.Enemies.Active[0].Fear(3f));

            s = Challenge("loner");
            s.Play(1.5f);
            // loner keeps exactly one weapon working, yet the grid still holds two items, and the
            // HUD names the working one.
            WeaponInstance only = Assert.Single(s.Run.Weapons.weapons);
            Assert.Equal(2, Profile.Data.items.Count(i => i.onGrid));
            Assert.Contains(Loc.F("Работает только {0}", only.Name), Runs.Texts(s.Hud));

            s = Challenge("invasion");
            s.Play(8f);
            Assert.NotEmpty(s.Run.Enemies.Active);
            // Under invasion, every enemy active after 8 s is an elite.
            Assert.All(s.Run.Enemies.Active, e => Assert.True(e.cfg.elite));

            // The still hero's ring drifts off him.
            s = Challenge("wandering_maw");
            s.Play(3f);
            // Within 3 s the ring's centre is more than 0.3 from the hero, who never moved.
            Assert.True((s.Run.Vortex.C - s.Run.Player.pos).magnitude > 0.3f);
        }

        [Fact]
        public void EachVowChangesTheRun()
        {
            // Every vow except second_boss, which has its own test below.
            string[] all = GameDatabase.I.vows.Select(v => v.id).Where(id => id != "second_boss").ToArray();
            Session s = Runs.Start(1, null, all);
            RunController run = s.Run;
            Player hero = run.Player;
            // Oaths scales enemy hp by 7% each in the asserts below, e.g. 5 oaths give a factor of
            // 1.35.
            int oaths = run.Vows.Oaths;
            // One of the vows costs a starting heart.
            Assert.Equal(Profile.StartHearts() - 1, hero.hearts);
            Assert.Equal(0.26f * 0.5f, Light, 4);
            Assert.Equal(0.42f, run.EnemyGloom);
            // Hearts set high so later blows and the boss's spit can be counted without ending the
            // run.
            hero.hearts = 99;

            // Kills right beside the hero: a fifth blow up a second later; each gives less time.
            EnemyConfig crawler = run.Db.Enemy("crawler");
            float t = run.Vortex.T;
            for (int i = 0; i < 20; i++)
            {
                Enemy e = run.Enemies.Spawn(crawler, hero.pos + new Vector2(0.5f, 0f), run.CurrentHpMultiplier);
                // Crawler hp times the current multiplier, times 1.25 from a vow, times the oath
                // factor.
                Assert.Equal(crawler.hp * run.CurrentHpMultiplier * 1.25f * (1f + 0.07f * oaths), e.maxHp, 2);
                // Source -1 marks a blow from nothing the hero carries.
                run.Enemies.Damage(e, new DamageInfo { amount = 1e6f, source = -1, from = e.pos });
            }
            // Each of the 20 kills adds the crawler's reward times the tier's kill multiplier, cut
            // to 70% by a vow.
            Assert.Equal(t + 20 * crawler.timeReward * run.Difficulty.killRewardMultiplier * 0.7f, run.Vortex.T, 2);
            t = run.Vortex.T;
            s.Play(0.9f);
            Assert.Equal(99, hero.hearts);
            // The maw drains 1.2 times as fast: 0.9 s of play takes 1.08 s.
            Assert.Equal(t - 0.9f * 1.2f, run.Vortex.T, 2);
            s.Play(0.2f);
            // By 1.1 s after the kills at least one blow has landed.
            Assert.True(hero.hearts < 99);

            Enemy walker = run.Enemies.Spawn(crawler, hero.pos + new Vector2(3f, 0f), 1f);
            s.Step();
            // After one step the walker moves at its config speed raised 15%.
            Assert.Equal(walker.cfg.speed * 1.15f, walker.vel.magnitude, 2);

            // The spawns so far, against the wave's rate a quarter faster.
            float rate = run.Difficulty.waves.rows[0].spawnsPerSecond * run.Difficulty.spawnMultiplier * 1.25f;
            // The 20 crawlers and the walker made by the test are taken off the total of live and
            // killed enemies, leaving only the spawner's.
            int spawned = run.Enemies.Count + run.Loot.kills.Values.Sum() - 21;
            // One below the floor is allowed for a spawn not yet due.
            Assert.InRange(spawned, Mathf.FloorToInt(rate * run.RunTime) - 1, Mathf.FloorToInt(rate * run.RunTime));

            // Two more elites come spread before the boss, the first at a third of the way.
            ((IDebugHost)run).SkipTo(run.Spawner.BossTime / 3f);
            s.Step();
            Assert.Contains(run.Enemies.Active, e => e.cfg.elite);

            // The boss: tougher and quicker, its spit a quarter faster.
            Enemy boss = Runs.ToBoss(s);
            // Boss hp: the tier's base, times 1.3 from a vow, times the oath factor.
            Assert.Equal(run.Difficulty.bossHp * 1.3f * (1f + 0.07f * oaths), boss.maxHp, 0);
            float spitTimer = boss.t1;
            s.Play(0.5f);
            // boss.t1 rises by 0.65 over 0.5 s of play, 1.3 times the time passed.
            Assert.Equal(spitTimer + 0.65f, boss.t1, 2);
            // With the other enemies gone, only the boss's spit can cost a heart.
            foreach (Enemy e in run.Enemies.Active.Where(e => !e.cfg.boss)) { run.Enemies.Despawn(e); }
            int hearts = hero.hearts;
            Runs.Until(s, () => run.Projectiles.EnemyCount > 0, 3f);
            Assert.Equal(boss.cfg.projectileCount, run.Projectiles.EnemyCount);
            // reach is the gap the spit covers: the distance between centres less the hero's
            // radius and 0.2.
            float fired = run.RunTime, reach = (boss.pos - hero.pos).magnitude - hero.Radius - 0.2f;
            Runs.Until(s, () => hero.hearts < hearts, 2f);
            // The flight time should equal reach over the projectile speed raised 25%, within 0.05
            // s.
            Assert.Equal(reach / (boss.cfg.projectileSpeed * 1.25f), run.RunTime - fired, 0.05f);
        }

        [Fact]
        public void SecondBossVowSendsABossOfTheTierBelow()
        {
            // Eight vows from TenOaths plus second_boss.
            Session s = Runs.Start(1, null, Runs.TenOaths.Take(8).Append("second_boss").ToArray());
            RunController run = s.Run;
            Enemy boss = Runs.ToBoss(s);
            Enemy second = run.Enemies.Active.Single(e => e.cfg.boss && e != boss);
            // Needs the run's tier not to be the first, or the index -1 throws.
            DifficultyConfig below = run.Db.difficulties[run.Db.difficulties.IndexOf(run.Difficulty) - 1];
            Assert.NotEqual(boss.cfg, second.cfg);
            Assert.Contains(second.cfg, below.bosses);
            // Second boss hp: the lower tier's base, times 0.6 and the oath hp factor.
            Assert.Equal(below.bossHp * 0.6f * run.Vows.OathHp, second.maxHp, 0);
            Assert.Contains(Loc.F("Два вожака: {0} и {1}", boss.cfg.Name, second.cfg.Name), Runs.Texts(s.Hud));
            // The first boss's fall ends the fight.
            run.Enemies.Damage(boss, new DamageInfo { amount = 1e6f, source = -1, from = boss.pos });
            Assert.Equal(RunPhase.Victory, run.Phase);
            Assert.False(second.alive);
        }
    }
}
