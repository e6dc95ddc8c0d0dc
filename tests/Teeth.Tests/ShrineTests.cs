/*
 * Plays whole runs through the host Session, one frame per Step, to check shrine capture, the
 * three rewards in both choice modes, a choice running out, death during a choice, the one-time
 * shrine hint, and blood altars that fill on kills and renew in endless mode. Begin resets the
 * profile, seeds UnityEngine.Random with 11 and starts a run. Raise, Capture, Kill and Altar then
 * bring the run to the state each test needs. Tests that change GameDatabase settings, which all
 * tests share, put the old value back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Random = UnityEngine.Random;

namespace Teeth.Tests
{
    // Shrines and blood altars in runs played through the host. The backpack's grid is emptied
    // unless a test needs a weapon, so only the test's own blows land.
    public class ShrineTests
    {
        /// <summary>
        /// taught marks the shrine hint as already seen; pass false to have the first shrine open
        /// it.
        /// </summary>
        static Session Begin(bool weapons = false, bool taught = true)
        {
            TestData.Fresh();
            Profile.Data.controlsTaught = true;
            Profile.Data.shrineTaught = taught;
            if (!weapons) { foreach (ItemData item in Profile.Data.items) item.onGrid = false; }
            // A fixed seed, so whatever the run draws from UnityEngine.Random repeats from test to
            // test.
            Random.InitState(11);
            return TestData.Run();
        }

        /// <summary>
        /// The texts the HUD shows right now, so hints and choices can be checked by their
        /// localized strings.
        /// </summary>
        static List<string> Hud(Session s) => Session.VisibleTexts(s.Hud.rootVisualElement);

        // Skips the run to the shrine's time; the next frame raises it.
        static ShrineObject Raise(Session s, float at)
        {
            ((IDebugHost)s.Run).SkipTo(at);
            s.Step();
            // The shrine that frame raised, read as the run's current one.
            return s.Run.Shrines.Current;
        }

        // Stands the hero in the first shrine until it is captured; the reward spheres' places.
        static (ShrineObject, Vector2[]) Capture(Session s)
        {
            RunController run = s.Run;
            ShrineObject shrine = Raise(s, run.Shrines.Config.firstSpawnTime);
            // Standing on the shrine's centre starts the capture.
            run.Player.pos = shrine.pos;
            run.Player.hearts = 50;                             // the waves' bites don't end the test
            // At most 120 frames; the assert below fails if the capture takes longer.
            for (int i = 0; i < 120 && !shrine.captured; i++) s.Step();
            Assert.True(shrine.captured);
            ShrineConfig cfg = run.Shrines.Config;
            // The sphere places are recomputed with AltarOrb.Places from the shrine's position and
            // the configured distance and radius, so tests can walk the hero onto them.
            return (shrine, AltarOrb.Places(run, shrine.pos, cfg.sphereDistance, cfg.sphereRadius));
        }

        static void WithMode(ShrineChoiceMode mode, System.Action test)
        {
            // The config is the shared GameDatabase instance, so the old mode is restored in
            // finally even when an assert in the test throws.
            ShrineConfig cfg = GameDatabase.I.shrine;
            ShrineChoiceMode was = cfg.choiceMode;
            cfg.choiceMode = mode;
            try { test(); }
            finally { cfg.choiceMode = was; }
        }

        static void Kill(RunController run, Vector2 at)
        {
            // A crawler spawned there and hit for 10000 dies at once, so each call is one kill at
            // that spot.
            Enemy e = run.Enemies.Spawn(run.Db.Enemy("crawler"), at, 1f);
            run.Enemies.Damage(e, new DamageInfo { amount = 10000f, source = -1, from = at });
        }

        static BloodAltarObject Altar(RunController run, Vector2 at)
        {
            ArenaObjectFactory.Create(run, new ArenaSpawn { kind = ArenaSpawn.BloodAltar, pos = at });
            // The new altar is found as the last BloodAltarObject among the run's objects.
            return run.Objects.OfType<BloodAltarObject>().Last();
        }

        /// <summary>
        /// Altar spheres use the shrine config's distance and radius.
        /// </summary>
        static Vector2[] AltarPlaces(RunController run, BloodAltarObject altar) =>
            AltarOrb.Places(run, altar.pos, run.Db.shrine.sphereDistance, run.Db.shrine.sphereRadius);

        [Theory]
        [InlineData(ShrineReward.Damage)]
        [InlineData(ShrineReward.Time)]
        [InlineData(ShrineReward.Chaos)]
        public void ASphereTouchedAfterTheCaptureGivesItsReward(ShrineReward reward)
        {
            Session s = Begin();
            RunController run = s.Run;
            ShrineConfig cfg = run.Shrines.Config;
            (ShrineObject shrine, Vector2[] places) = Capture(s);
            // places[(int)reward] is this reward's sphere; a crawler stands 2 units from it toward
            // the vortex centre, giving the chaos pulses a target.
            Vector2 inward = (run.Vortex.C - places[(int)reward]).normalized;
            Enemy target = run.Enemies.Spawn(run.Db.Enemy("crawler"), places[(int)reward] + inward * 2f, 100f);
            float hp = target.hp, time = run.Vortex.T;
            string hint = Loc.T("Даёт возможность пожить подольше");
            // One frame after the capture, the spheres and their hints are up.
            s.Step();
            Assert.Contains(hint, Hud(s));                      // each sphere's hint stands while the choice lasts
            // Touching the chosen sphere grants exactly one shrine bonus and removes the hints.
            run.Player.pos = places[(int)reward];
            s.Step();
            Assert.Equal(1, run.Loot.shrineBonuses);
            Assert.DoesNotContain(hint, Hud(s));
            switch (reward)
            {
                case ShrineReward.Damage: Assert.Equal(cfg.damageBonus, run.Weapons.shrineDamage); break;
                // The gain may fall up to 0.1 short of the full time bonus.
                case ShrineReward.Time: Assert.InRange(run.Vortex.T - time, cfg.timeBonus - 0.1f, cfg.timeBonus); break;
                default:
                    Assert.Equal(hp - cfg.chaosDamage, target.hp);              // the first pulse at once
                    // All the later pulses land within chaosInterval × (pulses − 1) seconds; for
                    // instance, 3 pulses 1 s apart need 2.1 s with the margin.
                    s.Play(cfg.chaosInterval * (cfg.chaosPulses - 1) + 0.1f);
                    Assert.Equal(hp - cfg.chaosDamage * cfg.chaosPulses, target.hp);
                    break;
            }
            // shrineDamage is nonzero exactly when the Damage sphere was taken, so the other
            // rewards leave it at zero.
            Assert.NotEqual(ShrineReward.Damage == reward, run.Weapons.shrineDamage == 0f);
            // The other spheres are gone and the captured shrine gives nothing more.
            foreach (Vector2 p in places) { run.Player.pos = p; s.Play(0.2f); }
            // A full capture time on the captured shrine must not start a second capture.
            run.Player.pos = shrine.pos;
            s.Play(cfg.captureTime + 0.2f);
            Assert.Equal(1, run.Loot.shrineBonuses);
            // No pulse beyond the configured count lands later.
            if (reward == ShrineReward.Chaos) { Assert.Equal(hp - cfg.chaosDamage * cfg.chaosPulses, target.hp); }
        }

        [Fact]
        public void TheSlowMotionChoiceSlowsTheGameAndTakesAKey()
        {
            WithMode(ShrineChoiceMode.SlowMotion, () =>
            {
                Session s = Begin();
                RunController run = s.Run;
                ShrineConfig cfg = run.Shrines.Config;
                // The damage choice's text, with the bonus shown as a whole percent.
                string damageChoice = Loc.F("1 — урон +{0:0}%", cfg.damageBonus * 100f);
                // No choice is listed before the capture.
                Assert.DoesNotContain(damageChoice, Hud(s));
                Capture(s);
                s.Step();
                // The step after the capture slows the game to the configured scale.
                Assert.Equal(cfg.slowMotionScale, Time.timeScale);
                Assert.Contains(damageChoice, Hud(s));
                // Digit1 picks the first choice, the damage bonus.
                s.Tap(Key.Digit1);
                Assert.Equal(cfg.damageBonus, run.Weapons.shrineDamage);
                Assert.Equal(1, run.Loot.shrineBonuses);
                Assert.DoesNotContain(damageChoice, Hud(s));
                // Normal speed returns on the frame after the pick.
                s.Step();
                Assert.Equal(1f, Time.timeScale);
            });
        }

        [Theory]
        [InlineData(ShrineChoiceMode.Spheres)]
        [InlineData(ShrineChoiceMode.SlowMotion)]
        public void AChoiceLeftUnansweredRunsOutWithNoReward(ShrineChoiceMode mode)
        {
            WithMode(mode, () =>
            {
                Session s = Begin();
                RunController run = s.Run;
                ShrineConfig cfg = run.Shrines.Config;
                (ShrineObject shrine, Vector2[] places) = Capture(s);
                // Spheres live in game time; the key window in real time, though the game is slowed.
                s.Play((mode == ShrineChoiceMode.Spheres ? cfg.sphereLifetime : cfg.slowMotionChoiceTime) + 0.1f);
                // Once the choice runs out, both the choice's scale and Unity's time scale are
                // back to 1.
                Assert.Equal(1f, run.Shrines.ChoiceTimeScale);
                Assert.Equal(1f, Time.timeScale);
                // Neither touching a sphere's old place nor pressing 1 gives anything once the
                // window has closed.
                run.Player.pos = places[0];
                s.Tap(Key.Digit1);
                s.Step();
                Assert.Equal(0, run.Loot.shrineBonuses);
                Assert.Equal(0f, run.Weapons.shrineDamage);
                // The captured shrine stays current.
                Assert.Same(shrine, run.Shrines.Current);
            });
        }

        [Fact]
        public void DeathCancelsTheShrineAndItsChoice()
        {
            WithMode(ShrineChoiceMode.SlowMotion, () =>
            {
                Session s = Begin();
                RunController run = s.Run;
                (ShrineObject shrine, _) = Capture(s);
                // The chaos choice is listed, so the slow-motion choice is open when the hero
                // dies.
                Assert.Contains(Loc.T("3 — волна хаоса"), Hud(s));
                run.Player.hearts = 0;
                s.Step();
                // Zero hearts move the run to Dying on the next frame, which removes the shrine
                // and ends its choice.
                Assert.Equal(RunPhase.Dying, run.Phase);
                Assert.Null(run.Shrines.Current);
                Assert.False(shrine.alive);
                Assert.Equal(1f, run.Shrines.ChoiceTimeScale);
                Assert.DoesNotContain(Loc.T("3 — волна хаоса"), Hud(s));
                // Time.timeScale is back to 1 one frame later.
                s.Step();
                Assert.Equal(1f, Time.timeScale);
            });
        }

        [Fact]
        public void TheFirstShrineOfAProfileOpensTheHintOnce()
        {
            // An untaught profile, so the first shrine opens the hint.
            Session s = Begin(taught: false);
            RunController run = s.Run;
            ShrineConfig cfg = run.Shrines.Config;
            ShrineObject first = Raise(s, cfg.firstSpawnTime);
            Assert.True(run.Hud.ShrineHint.Open);
            // The profile is marked taught as soon as the hint opens, not when it closes.
            Assert.True(Profile.Data.shrineTaught);
            Assert.Contains(Loc.T("Храм"), Hud(s));
            float time = run.RunTime;
            s.Play(1.2f);                                       // the game waits on the hint
            Assert.Equal(time, run.RunTime);
            // Space closes the hint.
            s.Tap(Key.Space);
            Assert.False(run.Hud.ShrineHint.Open);
            // The next shrine takes the first one's place, with no hint.
            ShrineObject second = Raise(s, cfg.firstSpawnTime + cfg.interval);
            Assert.NotSame(first, second);
            Assert.False(first.alive);
            Assert.False(run.Hud.ShrineHint.Open);
            // A new run of the same profile has no hint either.
            s = new Session();
            // One step to start the run before time is skipped.
            s.Step();
            Raise(s, cfg.firstSpawnTime);
            Assert.False(s.Run.Hud.ShrineHint.Open);
        }

        // The capture rate of one frame, in shrines per capture time.
        static float Rate(Session s, ShrineObject shrine)
        {
            float p = shrine.progress;
            s.Step();
            // The progress gained in one frame, scaled by captureTime / Frame; for instance, with
            // a 5 s capture and 1/60 s frames, a gain of 1/300 gives 1, the normal rate, and 2/300
            // gives 2.
            return (shrine.progress - p) * s.Run.Shrines.Config.captureTime / Session.Frame;
        }

        // A worshipper praying at the shrine blocks the capture; charmed, it helps, and the capture goes twice as fast.
        [Fact]
        public void CaptureNeedsTheHeroInsideAndNoWorshipperPrayingAndGoesFasterWhenOneHelps()
        {
            Session s = Begin(weapons: true);                  // a weapon to own the charm
            RunController run = s.Run;
            foreach (WeaponInstance w in run.Weapons.weapons) w.timer = 99f;
            ShrineConfig cfg = run.Shrines.Config;
            ShrineObject shrine = Raise(s, cfg.firstSpawnTime);
            run.Player.hearts = 50;
            // The hero stands 0.3 outside the capture radius, on the side toward the vortex
            // centre.
            run.Player.pos = shrine.pos + (run.Vortex.C - shrine.pos).normalized * (cfg.captureRadius + 0.3f);
            // The worshipper starts 2.5 beyond the shrine, on the side away from the hero.
            Enemy monk = run.Enemies.Spawn(run.Db.Enemy("worshipper"), shrine.pos + (shrine.pos - run.Player.pos).normalized * 2.5f, 1f);
            s.Play(1.2f);
            // After 1.2 s the worshipper is in state 1 and, with the hero outside, nothing has
            // been captured.
            Assert.Equal((1, 0f), (monk.state, shrine.progress));
            run.Player.pos = shrine.pos;
            s.Play(0.5f);
            // Even with the hero inside, progress stays at 0 while the worshipper is uncharmed.
            Assert.Equal(0f, shrine.progress);
            // Once Charm succeeds, the worshipper helps the capture.
            Assert.True(monk.Charm(99f, 0));
            s.Play(0.3f);
            // Rates are compared to 2 decimal places: double while the worshipper helps, then 1
            // once it is killed.
            Assert.Equal(2f, Rate(s, shrine), 2);
            run.Enemies.Damage(monk, new DamageInfo { amount = 1e6f, source = -1, from = monk.pos });
            s.Play(0.3f);
            Assert.Equal(1f, Rate(s, shrine), 2);
            // Neither phase lasts long enough to finish the capture.
            Assert.False(shrine.captured);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(2, 6)]
        public void TwelveKillsFillTheAltarAndItsSphereGivesItsBoon(int boon, int level = 1)
        {
            // Weapons are kept only for boon 2, which raises a weapon's level.
            Session s = Begin(weapons: boon == 2);
            RunController run = s.Run;
            foreach (WeaponInstance w in run.Weapons.weapons) { w.level = level; }   // at VI none can be raised
            Player hero = run.Player;
            Vector2 start = hero.pos;
            BloodAltarObject altar = Altar(run, start + new Vector2(3f, 0f));
            // One kill short of full.
            for (int i = 0; i < BloodAltarObject.KillsToFill - 1; i++) Kill(run, altar.pos);
            // The places are recomputed after the last kill, not reused.
            Vector2[] places = AltarPlaces(run, altar);
            int hearts = hero.hearts;
            hero.pos = places[0];
            s.Step();
            Assert.Equal(hearts, hero.hearts);                  // not full yet: no spheres
            int levels = run.Weapons.weapons.Sum(w => w.level);
            // The last kill fills the altar.
            Kill(run, altar.pos);
            places = AltarPlaces(run, altar);
            // The boon index picks the sphere: 0 gives a heart, 1 speed, 2 a weapon level.
            hero.pos = places[boon];
            s.Step();
            Assert.Contains(Loc.T("Алтарь насытился кровью: коснись одной из трёх сфер"), Hud(s));
            Assert.Equal(hearts + (boon == 0 ? 1 : 0), hero.hearts);
            Assert.Equal(boon == 1 ? 1f + BloodBoons.SpeedBonus : 1f, hero.boonSpeed, 4);
            // The level sum rises by one only for boon 2 below maxLevel, so the (2, 6) case checks
            // the cap.
            Assert.Equal(levels + (boon == 2 && level < run.Db.backpack.maxLevel ? 1 : 0), run.Weapons.weapons.Sum(w => w.level));
            if (boon == 2) { Assert.NotEmpty(run.Weapons.weapons); }
            if (boon == 1)
            {
                hero.pos = start;
                // Holding D for one frame makes the hero move, so CurrentSpeed can be compared
                // with the boosted base speed.
                s.Press(Key.D);
                s.Step();
                s.Release(Key.D);
                Assert.Equal(hero.BaseSpeed * (1f + BloodBoons.SpeedBonus), hero.CurrentSpeed, 2);
            }
            // One boon an altar: the other spheres are gone, and the spent altar takes no more kills.
            for (int i = 0; i < BloodAltarObject.KillsToFill; i++) Kill(run, altar.pos);
            foreach (Vector2 p in places) { hero.pos = p; s.Step(); }
            // Hearts and speed are unchanged from the single boon.
            Assert.Equal(hearts + (boon == 0 ? 1 : 0), hero.hearts);
            Assert.Equal(boon == 1 ? 1f + BloodBoons.SpeedBonus : 1f, hero.boonSpeed, 4);
        }

        [Fact]
        public void AnAltarCountsKillsNearItOrWhileTheHeroStandsInItAndTeachesOnce()
        {
            Session s = Begin();
            RunController run = s.Run;
            Vector2 c = run.Player.pos;
            // Two altars, 3 units to either side of the hero.
            BloodAltarObject a = Altar(run, c + new Vector2(3f, 0f)), b = Altar(run, c + new Vector2(-3f, 0f));
            string hint = Loc.T("Алтарь насытился кровью: коснись одной из трёх сфер");
            // Kills 4 units above the hero, with the hero in neither zone, count for no altar, so
            // all 24 fill nothing.
            Vector2 far = c + Vector2.up * 4f;
            for (int i = 0; i < 2 * BloodAltarObject.KillsToFill; i++) Kill(run, far);
            s.Step();
            Assert.DoesNotContain(hint, Hud(s));
            Assert.False(Profile.Data.bloodAltarTaught);
            // The hero stands 0.3 inside a's zone, so the same distant kills now count for a.
            run.Player.pos = a.pos + Vector2.down * (BloodAltarObject.ZoneRadius - 0.3f);
            for (int i = 0; i < BloodAltarObject.KillsToFill; i++) Kill(run, far);
            s.Step();
            // Filling a sets bloodAltarTaught and shows the hint once.
            Assert.True(Profile.Data.bloodAltarTaught);
            Assert.Single(Hud(s), hint);
            // Kills at b's own position fill b while the hero is elsewhere.
            for (int i = 0; i < BloodAltarObject.KillsToFill; i++) Kill(run, b.pos);
            Vector2[] places = AltarPlaces(run, b);
            int hearts = run.Player.hearts;
            run.Player.pos = places[0];
            s.Step();
            Assert.Equal(hearts + 1, run.Player.hearts);        // b is full too
            // A second full altar adds no second hint.
            Assert.Single(Hud(s), hint);
        }

        [Fact]
        public void AfterAnEndlessBossASpentAltarWakesWithAHigherThreshold()
        {
            // endlessMinOaths is shared config, zeroed for the test and restored in finally.
            int oaths = GameDatabase.I.endlessMinOaths;
            GameDatabase.I.endlessMinOaths = 0;                 // endless without choosing vows
            try { EndlessRenew(); }
            finally { GameDatabase.I.endlessMinOaths = oaths; }
        }

        static void EndlessRenew()
        {
            TestData.Fresh();
            // Unlocked and selected, so the run gets its Endless part.
            Profile.Data.endlessUnlocked = Profile.Data.endlessSelected = true;
            Profile.Data.controlsTaught = Profile.Data.shrineTaught = true;
            foreach (ItemData item in Profile.Data.items) item.onGrid = false;
            Random.InitState(11);
            Session s = TestData.Run();
            RunController run = s.Run;
            Assert.NotNull(run.Endless);
            Player hero = run.Player;
            Vector2 start = hero.pos;
            BloodAltarObject altar = Altar(run, start + new Vector2(3f, 0f));
            // A first full fill, taken at sphere 0 for a heart.
            for (int i = 0; i < BloodAltarObject.KillsToFill; i++) Kill(run, altar.pos);
            int hearts = hero.hearts;
            hero.pos = AltarPlaces(run, altar)[0];
            s.Step();
            Assert.Equal(hearts + 1, hero.hearts);
            hero.pos = start;

            ((IDebugHost)run).SkipTo(run.Spawner.BossTime);
            // The frame after the skip to BossTime starts the boss phase.
            s.Step();
            Assert.True(run.BossPhase);
            string boss = run.Boss.cfg.Name;
            // Killing the boss ends the phase and moves the run to endless stage 1.
            run.Enemies.Kill(run.Boss, new DamageInfo { amount = 1f, source = -1, from = run.Boss.pos });
            s.Step();
            Assert.Equal((1, false), (run.EndlessStage, run.BossPhase));
            Assert.Contains(Loc.F("{0} повержен. Дальше будет сильнее. Алтари снова жаждут крови", boss), Hud(s));

            // The stage-1 threshold, rounded; it must exceed the base KillsToFill.
            int need = Mathf.RoundToInt(run.Endless.AltarKills(1));
            Assert.True(need > BloodAltarObject.KillsToFill);
            hearts = hero.hearts;
            // One kill short of the new threshold, so touching sphere 0's place gives nothing.
            for (int i = 0; i < need - 1; i++) Kill(run, altar.pos);
            hero.pos = AltarPlaces(run, altar)[0];
            s.Step();
            Assert.Equal(hearts, hero.hearts);
            hero.pos = start;
            // The last kill refills the spent altar.
            Kill(run, altar.pos);
            hero.pos = AltarPlaces(run, altar)[0];
            s.Step();
            Assert.Equal(hearts + 1, hero.hearts);
        }

        [Fact]
        public void SpheresStandInsideTheRingAndClearOfObstacles()
        {
            Session s = Begin();
            RunController run = s.Run;
            VortexSystem v = run.Vortex;
            // Sphere distance 1.5 and radius 0.35, around a point 1 unit right of the vortex
            // centre.
            const float d = 1.5f, r = 0.35f;
            Vector2 at = v.C + new Vector2(1f, 0f);
            Vector2[] plain = AltarOrb.Places(run, at, d, r);
            // An obstacle on the first plain place forces the three to turn.
            run.Arena.AddObstacle(plain[0], 0.5f);
            Vector2[] turned = AltarOrb.Places(run, at, d, r);
            // Every turned place is clear of obstacles and still exactly d from the centre, to 3
            // decimals.
            Assert.All(turned, p => Assert.False(run.Arena.Blocked(p, r)));
            Assert.All(turned, p => Assert.Equal(d, (p - at).magnitude, 3));
            // By the edge the three turn to fit; from outside the ring they are pulled in.
            foreach (Vector2 edge in new[] { v.C + Vector2.up * (v.Radius - d), v.C + Vector2.up * (v.Radius + 3f) })
            {
                Vector2[] places = AltarOrb.Places(run, edge, d, r);
                // Each sphere fits inside the ring, with 0.001 of slack, and the three places
                // differ.
                Assert.All(places, p => Assert.True(v.Inside(p, r - 0.001f)));
                Assert.Equal(3, places.Distinct().Count());
            }
        }
    }
}
