/*
 * Plays whole runs through Session, the host's scene and frame loop. Begin resets the profile,
 * takes every item off the grid, seeds Random with 7 and starts a run, optionally with a key
 * script. Each test then taps or holds keys, plays seconds or steps single frames, and checks the
 * run phase, the HUD and results texts, and the saved profile. Tests that add vows or altar nodes
 * call TestData.Fresh themselves and pass fresh: false to Begin, so their changes survive into the
 * run. The last group builds VortexSystem, SpawnDirector and ArenaGenerator directly to check the
 * rules the runs rest on.
 */
using System.Collections.Generic;
using System.Linq;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;
using Random = UnityEngine.Random;

namespace Teeth.Tests
{
    // Runs played through the host's scene and frame loop. Most empty the backpack's grid so no
    // weapon fights (weapons have their own tests) and a run goes only as the test steers it.
    public class RunTests
    {
        /// <summary>
        /// With fresh false, any changes a test made after its own reset carry into the run.
        /// </summary>
        static Session Begin(bool fresh = true, string script = null)
        {
            if (fresh) TestData.Fresh();
            Profile.Data.controlsTaught = true;
            foreach (ItemData item in Profile.Data.items) item.onGrid = false;
            // The same seed on every run keeps spawns and rolls repeatable.
            Random.InitState(7);
            return TestData.Run(script);
        }

        /// <summary>
        /// Only texts visible in the document's tree are returned, so hidden panels don't match an
        /// assert.
        /// </summary>
        static List<string> Texts(UIDocument doc) => Session.VisibleTexts(doc.rootVisualElement);

        // A crawler killed by a blow from nothing the hero carries, beside the hero.
        static void KillBeside(Session s, float dx)
        {
            RunController run = s.Run;
            // Hp multiplier 1, so a blow of 1000 is sure to kill at once.
            Enemy e = run.Enemies.Spawn(run.Db.Enemy("crawler"), run.Player.pos + new Vector2(dx, 0f), 1f);
            run.Enemies.Damage(e, new DamageInfo { amount = 1000f, source = -1, from = e.pos });
        }

        [Fact]
        public void DeathEndsTheRunWithResultsAndTheSaveUpdated()
        {
            Session s = Begin();
            RunController run = s.Run;
            // 1.2 units away, near enough for the drops to be picked up within the next 1.5 s.
            KillBeside(s, 1.2f);
            s.Play(1.5f);
            int souls = run.Loot.souls, gold = run.Loot.gold;
            Assert.True(souls > 0 && gold > 0); // picked up off the ground
            // Up to 20 more seconds for the run to end on its own; with no weapon fighting, the
            // crawlers take both starting hearts, as the record's heartsLost of 2 later shows.
            for (int i = 0; i < 20 && run.Phase != RunPhase.Results; i++) s.Play(1f);
            Assert.Equal(RunPhase.Results, run.Phase);
            List<string> shown = Texts(s.Results);
            Assert.Contains(Loc.T("Герой пал"), shown);
            Assert.Contains(Loc.F("Души: {0}", souls), shown);
            Assert.Contains(Loc.F("Убито врагов: {0}", 1), shown);
            // The HUD shows nothing once results are up.
            Assert.Empty(Texts(s.Hud));

            Profile.Load(); // what was written to disk
            SaveData save = Profile.Data;
            // On death the run's full souls and gold reach the save, unlike the halved amounts on
            // abandon below.
            Assert.Equal((souls, gold, 1), (save.souls, save.gold, save.runsPlayed));
            RunRecord record = Assert.Single(save.runHistory);
            Assert.Equal((int)RunOutcome.HeartsLost, record.outcome);
            Assert.Equal((1, 2), (record.kills, record.heartsLost));
        }

        [Fact]
        public void TheMawClosesWhenTimeRunsOut()
        {
            Session s = Begin();
            RunController run = s.Run;
            // Single finds the hero's renderer as the one drawn at sorting order 11, and fails if
            // any other shares it.
            var hero = Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None).Single(r => r.sortingOrder == 11).gameObject;
            Assert.Equal(8f, run.Vortex.Drain(8f), 3); // two seconds left
            s.Play(1f);
            Assert.Equal(RunPhase.Playing, run.Phase);
            // The radius follows T through the config's RadiusFor curve.
            Assert.Equal(run.Db.vortex.RadiusFor(run.Vortex.T), run.Vortex.Radius, 3);
            while (run.Phase == RunPhase.Playing) s.Step();
            Assert.Equal(RunPhase.Closing, run.Phase);
            // 80% of closeDuration in, the run is still Closing, yet the hero's object is already
            // inactive.
            s.Play(run.Db.vortex.closeDuration * 0.8f);
            Assert.Equal(RunPhase.Closing, run.Phase);
            Assert.False(hero.activeSelf); // swallowed before the results
            // The last 20% ends the close and opens the results.
            s.Play(0.2f);
            Assert.Equal(RunPhase.Results, run.Phase);
            Assert.Equal(0f, run.Vortex.VisualRadius);
            Assert.Contains(Loc.T("Пасть сомкнулась"), Texts(s.Results));
            Assert.Equal((int)RunOutcome.RingClosed, Profile.Data.runHistory[0].outcome);
        }

        [Fact]
        public void DashSpendsAChargeAndHurtTakesAHeartThenGuards()
        {
            Session s = Begin();
            Player p = s.Run.Player;
            PlayerConfig cfg = s.Run.Db.player;
            // The hero starts with one charge, spent by this dash.
            s.Tap(Key.Space);
            Assert.True(p.Dashing);
            Assert.Equal(0, p.dashes);
            Assert.False(p.Hurt("test")); // a dash takes no hit
            s.Play(cfg.dashDuration + 0.05f);
            Assert.False(p.Dashing);
            // The dash ends at x equal to dashDistance, so with no key held it went along +x from
            // x 0.
            Assert.Equal(cfg.dashDistance, p.pos.x, 0.01f);
            s.Tap(Key.Space);
            Assert.False(p.Dashing); // no charge left

            // The first hit takes the two starting hearts to one and is counted as hearts_lost in
            // the loot.
            Assert.True(p.Hurt("test"));
            Assert.Equal(1, p.hearts);
            Assert.Equal(1, s.Run.Loot.Get("hearts_lost"));
            s.Step();
            // One full and one empty heart on the HUD after a step.
            Assert.Contains("♥♡", Texts(s.Hud));
            // A blow 0.1 s before invulnerability ends is refused; one 0.05 s after it ends lands.
            s.Play(cfg.invulnerabilityAfterHit - 0.1f);
            Assert.False(p.Hurt("test"));
            s.Play(0.15f);
            Assert.True(p.Hurt("test"));
            s.Step();
            // Losing the last heart moves the run to Dying, not straight to Results.
            Assert.Equal(RunPhase.Dying, s.Run.Phase);
        }

        [Fact]
        public void WavesSpawnOnTheRingAndChaseTheHero()
        {
            Session s = Begin();
            RunController run = s.Run;
            while (run.Enemies.Count == 0) s.Step();
            Enemy e = run.Enemies.Active[0];
            float offset = run.Difficulty.waves.spawnRingOffset;
            // Spawns sit spawnRingOffset outside the ring's current radius, measured from its
            // centre.
            Assert.Equal(run.Vortex.Radius + offset, (e.pos - run.Vortex.C).magnitude, 0.1f);
            // Spawned hp is the config hp times the current multiplier.
            Assert.Equal(e.cfg.hp * run.CurrentHpMultiplier, e.maxHp, 3);
            float far = (e.pos - run.Player.pos).magnitude;
            s.Play(3f);
            // Over 3 s the enemy closes more than 2 units on the hero.
            Assert.True((e.pos - run.Player.pos).magnitude < far - 2f);
            float rate = run.Difficulty.waves.rows[0].spawnsPerSecond * run.Difficulty.spawnMultiplier;
            // The count over 3 s follows the first wave row's rate, with up to two extra allowed.
            Assert.InRange(run.Enemies.Count, (int)(rate * 3f), (int)(rate * 3f) + 2);
        }

        [Fact]
        public void ChestsRemainsAndHeartsAreTakenByTouch()
        {
            Session s = Begin();
            RunController run = s.Run;
            Player p = run.Player;
            // Dropped at the hero's feet; the last object added is taken as this chest.
            run.DropChest(p.pos, 0.3f);
            ChestObject chest = (ChestObject)run.Objects[run.Objects.Count - 1];
            s.Step();
            Assert.True(chest.alive); // still in the air
            // Once landed it is opened by touch, adding one item to chestItems and to the HUD's
            // chest count.
            s.Play(0.7f);
            Assert.False(chest.alive);
            Assert.Single(run.Loot.chestItems);
            Assert.Contains(Loc.F("Сундуки: {0}", 1), Texts(s.Hud));

            // Half a unit above the hero, near enough to be broken by touch.
            var remains = new RemainsObject(run, p.pos + Vector2.up * 0.5f);
            run.AddObject(remains);
            s.Play(1.5f);
            Assert.False(remains.alive);
            Assert.Equal(1, run.Loot.remainsBroken);
            // Gold lands within the tier's remainsGold range, x as the lower bound and y as the
            // upper.
            Assert.InRange(run.Loot.gold, run.Difficulty.remainsGold.x, run.Difficulty.remainsGold.y);

            run.AddObject(new HeartPickup(run, p.pos, 5f));
            s.Step();
            // The pickup on the hero is taken on the next step.
            Assert.Equal(3, p.hearts); // past the starting two
            // At MaxHearts there is no room, so the next pickup is left lying.
            p.hearts = HeartPickup.MaxHearts;
            var spare = new HeartPickup(run, p.pos, 0.5f);
            run.AddObject(spare);
            s.Step();
            Assert.True(spare.alive); // no room: it lies there
            s.Play(0.5f);
            Assert.False(spare.alive); // and fades
            // The pickup faded within 0.5 s and hearts stay at the cap.
            Assert.Equal(HeartPickup.MaxHearts, p.hearts);
        }

        [Fact]
        public void PauseAbandonRestartAndHub()
        {
            Session s = Begin();
            RunController run = s.Run;
            // Two kills and a chest leave souls, gold and one chest item to weigh against what an
            // abandon keeps.
            KillBeside(s, 1.2f);
            KillBeside(s, -1.2f);
            run.DropChest(run.Player.pos, 0.3f);
            s.Play(1.5f);
            int souls = run.Loot.souls, gold = run.Loot.gold, items = Profile.Data.items.Count;
            Assert.Single(run.Loot.chestItems);

            s.Tap(Key.Escape);
            Assert.True(run.Paused);
            Assert.Contains(Loc.T("Пауза"), Texts(s.Hud));
            float t = run.Vortex.T, time = run.RunTime;
            s.Play(1f);
            // While paused, Play moves neither the maw's time nor the run clock.
            Assert.Equal((t, time), (run.Vortex.T, run.RunTime));
            s.Tap(Key.Escape);
            Assert.False(run.Paused);
            s.Step();
            // One step after unpausing, the maw drains again.
            Assert.True(run.Vortex.T < t);
            s.Tap(Key.Escape);
            // The pause panel's abandon button, found by its name.
            s.Hud.rootVisualElement.Q<Button>("abandon").SimulateClick();
            s.Step();
            Assert.Equal(RunPhase.Results, run.Phase);
            Assert.Contains(Loc.T("Забег брошен"), Texts(s.Results));
            // Abandon banks half the souls and gold, rounded down by integer division (7 souls
            // bank 3), and the item count is unchanged, so the chest item is not kept.
            Assert.Equal((souls / 2, gold / 2, items), (Profile.Data.souls, Profile.Data.gold, Profile.Data.items.Count));
            Assert.Equal((int)RunOutcome.Abandoned, Profile.Data.runHistory[0].outcome);

            s.Tap(Key.R); // the results' restart
            // ScenesBuilt counts scene builds; this restart makes the second.
            Assert.Equal(2, s.ScenesBuilt);
            s.Step();
            Assert.Equal(RunPhase.Playing, s.Run.Phase);
            s.Tap(Key.Escape);
            s.Tap(Key.R); // the pause's restart
            Assert.Equal(3, s.ScenesBuilt);
            s.Step();
            s.Tap(Key.Escape);
            // The pause panel's hub button, found by its name, leaves the run for the hub.
            s.Hud.rootVisualElement.Q<Button>("hub").SimulateClick();
            s.Step();
            Assert.True(s.InHub);
            Assert.Equal(1, Profile.Data.runsPlayed); // only the abandoned run ended
        }

        [Fact]
        public void TheKeyScriptReadsTapsHoldsAndClicksAndRefusesABadEntry()
        {
            // Each entry parses to (time, key, hold, action, argument): + gives hold 1, - gives
            // -1, a plain key 0; key names ignore case, a comma separates entries sharing a token,
            // underscores in click names become spaces, and entries come back sorted by time, so
            // 2:-d, written first, comes fourth.
            Assert.Equal(new[] { (0.5f, Key.D, 1, (string)null, (string)null), (1f, Key.None, 0, "click", "Give up"), (1.5f, Key.Space, 0, null, null),
                    (2f, Key.D, -1, null, null), (3f, Key.None, 0, "type", "35") },
                Session.ParseScript("2:-d 0.5:+D,1:click:Give_up 1.5:space 3:type:35"));
            // An unknown key name, a number in the key slot and a time that isn't a number are
            // each refused with ArgumentException.
            Assert.Throws<System.ArgumentException>(() => Session.ParseScript("1:Foo"));
            Assert.Throws<System.ArgumentException>(() => Session.ParseScript("1:999"));
            Assert.Throws<System.ArgumentException>(() => Session.ParseScript("x:W"));
        }

        [Fact]
        public void ATapOfWMovesTheHeroForOneFrame()
        {
            // A scripted tap of W at 0.1 s.
            Session s = Begin(script: "0.1:W");
            Vector2 start = s.Run.Player.pos;
            s.Play(0.1f);
            // The scripted key is down during its frame and up on the next.
            Assert.True(Keyboard.current.wKey.isPressed);
            s.Step();
            Assert.False(Keyboard.current.wKey.isPressed);
            Vector2 moved = s.Run.Player.pos;
            Assert.True(moved.y > start.y);
            // Tap moves the hero before returning, so it runs a frame of its own.
            s.Tap(Key.S);
            Assert.True(s.Run.Player.pos.y < moved.y);
            s.Step();
            Assert.False(Keyboard.current.sKey.isPressed);
        }

        [Fact]
        public void AClickOnTheScriptGivesUpFromThePausePanel()
        {
            // The click on a missing button doesn't stop the script; spaces in the real button's
            // text become underscores, as the parser expects.
            Session s = Begin(script: "0.2:Escape 0.5:click:No_such_button 0.6:click:" + Loc.T("Сдаться").Replace(' ', '_'));
            s.Play(0.5f);
            Assert.True(s.Run.Paused);
            s.Play(0.2f);
            Assert.Equal(RunPhase.Results, s.Run.Phase);
            Assert.Contains(Loc.T("Забег брошен"), Texts(s.Results));
        }

        [Fact]
        public void TheScriptTypesASecondIntoTheDebugPanelAndGoSkipsThere()
        {
            // F1 opens the debug panel, type puts 30 in its field, and the click hits the go
            // button by its text.
            Session s = Begin(script: "0.2:F1 0.3:type:30 0.4:click:" + Loc.T("Перейти"));
            s.Play(0.5f);
            // The skip lands on 30 s, and within the 0.2 s of play after it.
            Assert.True(s.Run.RunTime >= 30f && s.Run.RunTime < 30.2f);
        }

        [Fact]
        public void AClickOnAStepperByItsNameRaisesTheMusic()
        {
            // Escape, then the settings button by its text, then the stepper named music-up.
            Session s = Begin(script: "0.2:Escape 0.3:click:" + Loc.T("Настройки") + " 0.4:click:music-up");
            float music = GameSettings.MusicVolume;
            s.Play(0.5f);
            // One click raises the music volume by 0.1.
            Assert.Equal(music + 0.1f, GameSettings.MusicVolume, 3);
        }

        [Fact]
        public void TheControlsTutorialHoldsTheFirstRunUntilTheHeroMovesAndDashes()
        {
            TestData.Fresh();
            foreach (ItemData item in Profile.Data.items) item.onGrid = false;
            // Built without Begin, so controlsTaught stays as Fresh left it and the tutorial runs.
            var s = new Session();
            RunController run = s.Run;
            s.Play(1f);
            Assert.True(run.Practice);
            Assert.Contains(Loc.T("Как играть"), Texts(s.Hud));
            run.Vortex.Drain(6f); // a ring inside the clear start
            float t = run.Vortex.T;
            s.Press(Key.D);
            s.Play(2f); // into the teeth: pushed, not hurt
            s.Release(Key.D);
            Assert.Equal(2, run.Player.hearts);
            // The teeth pushed the hero back inside the ring's radius.
            Assert.True(run.Player.pos.x < run.Vortex.Radius);
            Assert.True(run.Practice);
            // While practising, the maw doesn't drain and no enemies spawn.
            Assert.Equal((t, 0), (run.Vortex.T, run.Enemies.Count));
            s.Tap(Key.Space);
            s.Step();
            // The dash ends the practice and hides its panel.
            Assert.False(run.Practice);
            Assert.DoesNotContain(Loc.T("Как играть"), Texts(s.Hud));
            s.Play(1f);
            // Once practice is over the maw drains again.
            Assert.True(run.Vortex.T < t);

            s = new Session(); // shown once only
            s.Step();
            Assert.False(s.Run.Practice);
        }

        [Fact]
        public void TheDebugPanelSkipsAheadInTheStage()
        {
            Session s = Begin();
            RunController run = s.Run;
            s.Tap(Key.F1);
            // Once open, the panel shows a readout starting "T = ".
            Assert.Contains(Texts(s.Debug), t => t.StartsWith("T = "));
            TextField field = s.Debug.rootVisualElement.Q<TextField>("debug-skip");
            field.value = "30";
            field.Focus();
            s.Tap(Key.Space);
            // With the field focused, Space goes to typing, so the single dash charge is still
            // there.
            Assert.Equal(1, run.Player.dashes); // typing, not dashing
            // Enter submits the skip and drops the field's focus.
            s.Tap(Key.Enter);
            Assert.Null(field.focusController.focusedElement);
            Assert.True(run.RunTime >= 30f);
            // The hp multiplier is the wave row's at 30 s times the tier's own.
            Assert.Equal(run.Difficulty.waves.RowAt(30f).hpMultiplier * run.Difficulty.hpMultiplier, run.CurrentHpMultiplier, 3);
            s.Step();
            Assert.Contains(run.Enemies.Active, e => e.cfg.id == "brute"); // due at 30 s
        }

        [Fact]
        public void TheShowcasePlaysInASandboxAndLeavesItOnDestroy()
        {
            TestData.Fresh();
            // A profile with no items and 123 gold, to show the sandbox leaves it untouched.
            Profile.Data.items.Clear();
            Profile.Data.gold = 123;
            // A companion alone: nothing fights, whatever the weapons do.
            RunController.PendingShowcase = new RunController.ShowcaseRequest { build = "copper_wire:1@1,1,0", radius = 6f };
            var s = new Session();
            s.Play(5f);
            RunController run = s.Run;
            // The request is consumed when the run starts.
            Assert.Null(RunController.PendingShowcase);
            Assert.True(Profile.InSandbox);
            // Inside the sandbox the profile holds the showcase's item alone.
            Assert.Equal("copper_wire", Assert.Single(Profile.Data.items).id);
            Assert.Equal(6f, run.Vortex.Radius);
            Assert.InRange(run.Enemies.Count, 1, 5);
            Assert.Equal(run.Db.player.hearts, run.Player.hearts); // never hurt
            Assert.False(run.Practice); // a new profile, but no tutorial
            Assert.Empty(Texts(s.Hud));
            // Sound stays on, but the camera's AudioListener is turned off.
            Assert.False(Sfx.Muted);
            Assert.False(s.Camera.GetComponent<AudioListener>().enabled);

            // Destroying the run leaves the sandbox: the profile's gold and empty items return,
            // with no run recorded.
            Object.Destroy(run.gameObject);
            s.Step();
            Assert.False(Profile.InSandbox);
            Assert.Equal((123, 0), (Profile.Data.gold, Profile.Data.items.Count));
            Assert.Empty(Profile.Data.runHistory);
        }

        // ---- The rules these runs rest on ----

        [Fact]
        public void TheMawDrainsCapsSettlesAndFollowsTheHeroInsideTheArena()
        {
            TestData.Fresh();
            VortexConfig cfg = GameDatabase.I.vortex;
            // Built directly; the Rect is the arena the centre may move in, 20 by 20 around the
            // origin.
            var v = new VortexSystem(cfg, 100f, new Rect(-10f, -10f, 20f, 20f));
            // A new maw starts at the time cap.
            Assert.Equal(cfg.timeCap, v.T);
            v.DrainRate = 2f;
            // One second at drain rate 2 takes 2 from T.
            v.Tick(1f, Vector2.zero);
            Assert.Equal(cfg.timeCap - 2f, v.T, 3);
            Assert.Equal(cfg.RadiusFor(v.T), v.Radius, 3);
            // Drain returns what it took, capped at what was left.
            Assert.Equal(cfg.timeCap - 2f, v.Drain(99f), 3); // takes only what is left
            // At zero time the radius is cfg.rMin.
            Assert.Equal(cfg.rMin, v.Radius, 3);
            v.Tick(1f, Vector2.zero);
            // AddTime clips at timeCap; Radius jumps, while VisualRadius lags behind.
            v.AddTime(99f);
            Assert.Equal(cfg.timeCap, v.T);
            Assert.True(v.VisualRadius < v.Radius - 1f); // the drawn ring catches up
            // After three settle times the drawn ring is within 0.1 of the radius.
            v.Tick(cfg.pushSettleTime * 3f, Vector2.zero);
            Assert.Equal(v.Radius, v.VisualRadius, 0.1f);

            v.Tick(0.1f, new Vector2(0.2f, 0f)); // in proportion to the gap
            float c = v.C.x;
            // The centre moves by gap times centerFollowGain times dt, e.g. a gap of 0.2 over 0.1
            // s.
            Assert.Equal(0.2f * cfg.centerFollowGain * 0.1f, c, 3);
            v.Tick(0.1f, new Vector2(50f, 0f)); // never faster than the cap
            Assert.Equal(c + cfg.centerMaxSpeed * 0.1f, v.C.x, 3);
            Assert.True(v.Shifting);
            // Sixty more ticks would carry it far past 10, but the Rect's right edge holds it at x
            // 10.
            for (int i = 0; i < 60; i++) v.Tick(0.1f, new Vector2(50f, 0f));
            Assert.Equal(10f, v.C.x, 3); // held at the arena's edge

            // Leaves T at 3.
            v.Drain(v.T - 3f);
            v.Freeze(); // the boss: no drain, no gain,
            Assert.True(v.Expanding); // and a narrow ring widens
            v.Tick(1f, Vector2.zero);
            v.AddTime(5f);
            // While frozen, AddTime adds nothing and Drain returns 0, and the radius rises to
            // bossMinRadius.
            Assert.Equal((3f, 0f), (v.T, v.Drain(5f)));
            Assert.Equal(cfg.bossMinRadius, v.Radius, 3);
            v.SetFrozenRadius(4f);
            Assert.Equal(4f, v.Radius);
            // Unfrozen, the drain rate of 2 set earlier applies again: 3 - 2 = 1.
            v.Unfreeze();
            v.Tick(1f, Vector2.zero);
            Assert.Equal(1f, v.T, 3);
        }

        [Fact]
        public void DashChargesRefillOneByOneAfterTheVowStretchedCooldown()
        {
            TestData.Fresh();
            Profile.Data.vowsUnlocked = true;
            Profile.Data.vows.Add("dash_cooldown"); // +50% cooldown
            Profile.Data.altarNodes.Add("dash"); // a second charge
            Session s = Begin(false);
            Player p = s.Run.Player;
            // The cooldown under the vow, 1.5 times the config's.
            float cooldown = s.Run.Db.player.dashCooldown * 1.5f;
            p.hearts = 99; // the crawlers come meanwhile
            Assert.Equal(2, p.maxDashes);
            // Two dashes 0.3 s apart spend both charges.
            s.Tap(Key.Space);
            s.Play(0.3f);
            s.Tap(Key.Space);
            Assert.Equal(0, p.dashes);
            // One charge returns about a full cooldown after the dashes, the second a further
            // cooldown later, so charges refill one by one, not together.
            s.Play(cooldown - 0.5f);
            Assert.Equal(0, p.dashes);
            s.Play(0.3f);
            Assert.Equal(1, p.dashes);
            s.Play(cooldown - 0.3f);
            Assert.Equal(1, p.dashes);
            s.Play(0.3f);
            Assert.Equal(2, p.dashes);
        }

        // A small ring keeps the moves inside the start circle the layout leaves clear.
        [Fact]
        public void TheTeethBiteAndThrowBackAndTeethAndObstaclesStopADash()
        {
            TestData.Fresh();
            Profile.Data.altarNodes.Add("dash"); // two charges: no waiting
            Session s = Begin(false);
            RunController run = s.Run;
            Player p = run.Player;
            // A narrower ring, so its rim lies inside the clear start circle.
            run.Vortex.Drain(6f);
            s.Step();
            // Placed 0.2 inside the rim, within the teeth's bite.
            p.pos = run.Vortex.C + new Vector2(run.Vortex.Radius - 0.2f, 0f);
            float bite = p.pos.x;
            s.Step();
            Assert.Equal(1, p.hearts);
            s.Play(run.Db.player.teethKnockbackDuration + 0.05f);
            // The bite throws the hero back teethKnockback along -x.
            Assert.Equal(bite - run.Db.player.teethKnockback, p.pos.x, 0.01f);
            // Invulnerability is waited out, so a later bite would count.
            s.Play(run.Db.player.invulnerabilityAfterHit);
            p.pos = run.Vortex.C + new Vector2(run.Vortex.Radius - 1f, 0f);
            s.Tap(Key.Space); // toward the teeth
            s.Play(0.2f);
            Assert.False(p.Dashing);
            // The dash stops with the hero's body still inside the ring.
            Assert.True((p.pos - run.Vortex.C).magnitude <= run.Vortex.Radius - p.Radius);
            Assert.Equal((1, RunPhase.Playing), (p.hearts, run.Phase)); // a dash is not bitten

            p.pos = Vector2.zero;
            Vector2 rock = new Vector2(-1.5f, 0f);
            // An obstacle of radius 0.5 at x -1.5, on the hero's way left.
            run.Arena.AddObstacle(rock, 0.5f);
            s.Press(Key.A);
            s.Play(0.3f);
            s.Release(Key.A);
            // Walking into it leaves the hero touching its edge: -1.5 + 0.5 + the hero's radius.
            Assert.Equal(rock.x + 0.5f + p.Radius, p.pos.x, 0.01f);
            s.Tap(Key.Space);
            Assert.False(p.Dashing); // stopped where it stands
            Assert.Equal(rock.x + 0.5f + p.Radius, p.pos.x, 0.01f);
        }

        [Fact]
        public void TheEndCreditsRewardsInFlightAndLosesDropsLeftOnTheGround()
        {
            Session s = Begin();
            RunController run = s.Run;
            float t = run.Vortex.T;
            // Six units away, out of pickup reach, so its drops stay on the ground.
            KillBeside(s, 6f); // out of the hero's reach
            // The kill still adds the crawler's time reward times the tier's kill multiplier.
            Assert.Equal(t + run.Db.Enemy("crawler").timeReward * run.Difficulty.killRewardMultiplier, run.Vortex.T, 3);
            // Remains on the hero are broken at once and their gold is picked up.
            run.AddObject(new RemainsObject(run, run.Player.pos));
            s.Step();
            // With one heart left, this hit ends the run.
            run.Player.hearts = 1;
            run.Player.Hurt("test");
            s.Play(2f);
            Assert.Equal(RunPhase.Results, run.Phase);
            // Souls left on the ground are lost, while the gold already picked up is banked.
            Assert.Equal(0, Profile.Data.souls);
            Assert.InRange(Profile.Data.gold, run.Difficulty.remainsGold.x, run.Difficulty.remainsGold.y);
        }

        [Fact]
        public void TheSpawnerKeepsToItsCapScheduleSkipsAndElites()
        {
            Session s = Begin();
            RunController run = s.Run;
            GameDatabase db = run.Db;
            // A hand-built table: at most 4 enemies, 10 spawns a second, hp multiplier 2.
            var table = ScriptableObject.CreateInstance<WaveTable>();
            table.maxEnemies = 4;
            table.rows.Add(new WaveRow { spawnsPerSecond = 10f, hpMultiplier = 2f, enemies = { new WeightedEnemy { enemy = db.Enemy("crawler") } } });
            table.scheduled.Add(new ScheduledSpawn { time = 5f, enemy = db.Enemy("flyer"), count = 3 });
            table.scheduled.Add(new ScheduledSpawn { time = 5f, enemy = db.Enemy("pixie") }); // not yet offered
            // With the table's 2, the 1.5 here gives hp three times the base, as the assert
            // checks.
            var spawner = new SpawnDirector(run, table, 1.5f, 1f, 1);
            // One second would bring 10 spawns, but the cap stops them at 4.
            spawner.Tick(1f, 1f);
            Assert.Equal(4, run.Enemies.Count); // the cap
            Assert.All(run.Enemies.Active, e => Assert.Equal(e.cfg.hp * 3f, e.maxHp, 3));
            // At 5 s the three scheduled flyers arrive.
            spawner.Tick(0.01f, 5f);
            Assert.Equal(3, Count(run, "flyer"));
            Assert.Equal(0, Count(run, "pixie"));
            spawner.Tick(0.01f, table.bossTime / 2f); // the one extra elite, mid-stage
            Assert.Equal(1, Count(run, "brute"));

            run.Enemies.KillAllSilently();
            s.Step();
            // SkipTo drops everything due before 40, so a tick at 40 spawns nothing.
            spawner = new SpawnDirector(run, table, 1f, 1f, 1);
            spawner.SkipTo(40f);
            spawner.Tick(0.01f, 40f);
            Assert.Equal(0, run.Enemies.Count); // skipped spawns are dropped
            // After EliteOnly only brutes come: two within 0.4 s and nothing else.
            spawner.EliteOnly(0.5f);
            spawner.Tick(0.4f, 41f);
            Assert.Equal(2, Count(run, "brute"));
            Assert.Equal(2, run.Enemies.Count);
        }

        /// <summary>
        /// Counts live enemies with the given config id.
        /// </summary>
        static int Count(RunController run, string id) => run.Enemies.Active.Count(e => e.alive && e.cfg.id == id);

        [Fact]
        public void TheArenaLayoutFollowsItsSeedAndKeepsTheStartClear()
        {
            TestData.Fresh();
            GameDatabase db = GameDatabase.I;
            DifficultyConfig tier = db.difficulties[0];
            var nodes = new List<string> { "blood_altars" };
            // Seed 5 gives the same layout twice; seed 6 gives another.
            var a = ArenaGenerator.Generate(db.arena, tier, nodes, 5).ToList();
            Assert.Equal(a.Select(x => x.pos), ArenaGenerator.Generate(db.arena, tier, nodes, 5).Select(x => x.pos));
            Assert.NotEqual(a.Select(x => x.pos), ArenaGenerator.Generate(db.arena, tier, nodes, 6).Select(x => x.pos));
            // The obstacle and remains counts come from the arena config; the blood_altars node
            // adds two altars.
            Assert.Equal(db.arena.obstacles, a.Count(x => x.kind == ArenaSpawn.Obstacle));
            Assert.Equal(db.arena.remains, a.Count(x => x.kind == ArenaSpawn.Remains));
            Assert.Equal(2, a.Count(x => x.kind == ArenaSpawn.BloodAltar));
            // Every spawn clears the start circle by its own radius.
            Assert.All(a, x => Assert.True(x.pos.magnitude >= db.arena.clearRadius + x.radius));
            DifficultyConfig poor = ScriptableObject.CreateInstance<DifficultyConfig>();
            // A blank tier gives obstacles only.
            Assert.DoesNotContain(ArenaGenerator.Generate(db.arena, poor, new List<string>(), 5), x => x.kind != ArenaSpawn.Obstacle);
        }
    }
}
