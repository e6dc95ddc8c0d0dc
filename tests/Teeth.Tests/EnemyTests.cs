/*
 * Spawns single enemies at offsets from the hero in seeded runs and checks their movement, states,
 * hearts taken and hp. Quiet empties the first difficulty's wave table for the run and restores it
 * afterward, and Near places each creature relative to the hero.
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
    // Each creature in a run through the host, spawned near a still hero on a bare arena with the
    // waves held back and a wide ring; the hero has no weapons unless a test needs them.
    public class EnemyTests
    {
        /// <summary>
        /// The wave rows are copied before clearing and restored in finally. The table is shared
        /// game data, so restoring it even after a failed assertion keeps later tests unaffected.
        /// </summary>
        static void Quiet(System.Action<Session> test, bool weapons = false)
        {
            TestData.Fresh();
            Profile.Data.tutorialOff = true;
            // Taking every item off the grid leaves the hero without weapons.
            if (!weapons) { foreach (ItemData d in Profile.Data.items) d.onGrid = false; }
            Random.InitState(5);
            WaveTable waves = GameDatabase.I.difficulties[0].waves;
            var rows = new List<WaveRow>(waves.rows);
            waves.rows.Clear();
            try
            {
                Session s = TestData.Run();
                // Filling the ring's time to its cap before the test starts.
                s.Run.Vortex.AddTime(s.Run.Db.vortex.timeCap);
                test(s);
            }
            finally { waves.rows.AddRange(rows); }
        }

        /// <summary>
        /// Offsets are relative to the hero's position, so x = 3 spawns three units to the hero's
        /// right.
        /// </summary>
        static Enemy Near(Session s, string id, float x, float y = 0f)
            => s.Run.Enemies.Spawn(s.Run.Db.Enemy(id), s.Run.Player.pos + new Vector2(x, y), 1f);

        [Theory]
        [InlineData("spitter")]
        [InlineData("flasker")]
        public void RangedEnemiesKeepTheirDistanceAndTheirShotOrFlaskHitsTheHero(string id) => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy e = Near(s, id, 3f);
            // Waits until the hero loses a heart. The enemy must then stand within 0.6 of its
            // preferred distance, so 3.4 to 4.6 for a distance of 4.
            Runs.Until(s, () => hero.hearts < 2, e.cfg.attackInterval + 2f);
            Assert.InRange((e.pos - hero.pos).magnitude, e.cfg.preferredDistance - 0.6f, e.cfg.preferredDistance + 0.6f);
        });

        [Fact]
        public void CharmedSpitterStandsOffAndShootsTheOtherEnemies() => Quiet(s =>
        {
            RunController run = s.Run;
            foreach (WeaponInstance w in run.Weapons.weapons) w.timer = 99f;   // only the spit lands
            Enemy spitter = Near(s, "spitter", 2f), foe = Near(s, "crawler", 2f, 4f);
            foe.stun = 99f;
            foe.hp = foe.maxHp = 100f;
            Vector2 at = spitter.pos;
            // Charm must succeed. Afterward the spitter stays within 0.1 of its spot, damages the
            // foe, and leaves the hero's 2 hearts untouched.
            Assert.True(spitter.Charm(99f, 0));
            s.Play(1f);
            Assert.True(foe.hp < foe.maxHp);
            Assert.True((spitter.pos - at).magnitude < 0.1f);
            Assert.Equal(2, run.Player.hearts);
        }, weapons: true);

        [Fact]
        public void ExploderStopsFlashesAndBurstsTakingAHeartAndHurtingItsNeighbours() => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy boom = Near(s, "exploder", 4f), neighbour = Near(s, "crawler", 1.8f, 1f);
            neighbour.stun = 99f;
            neighbour.hp = neighbour.maxHp = 100f;
            EnemyConfig cfg = boom.cfg;
            // State 1 is taken as the stop before the burst.
            Runs.Until(s, () => boom.state == 1, 2f);
            Vector2 at = boom.pos;
            s.Play(cfg.explodeDelay * 0.5f);
            // Halfway through the delay, the exploder hasn't moved and the hero is unhurt. The
            // rest of the delay plus 0.05 s is enough for the burst to land.
            Assert.Equal((at, 2), (boom.pos, hero.hearts));
            s.Play(cfg.explodeDelay * 0.5f + 0.05f);
            Assert.False(boom.alive);
            Assert.Equal(1, hero.hearts);
            Assert.Equal(cfg.explodeEnemyDamage, neighbour.maxHp - neighbour.hp, 3);
        });

        [Fact]
        public void ShieldTakesFrontHitsUntilItBreaksButNotBackHits() => Quiet(s =>
        {
            RunController run = s.Run;
            Enemy e = Near(s, "shieldbearer", 4f);
            e.stun = 99f;
            // The hit comes from the given point; Damage's result says whether it got through.
            bool Hit(Vector2 from) => run.Enemies.Damage(e, new DamageInfo { amount = 1f, source = -1, from = from });
            // A hit from beyond the shieldbearer's far side lands. Each of the armorHits hits from
            // the hero's side is blocked, and then one more lands, so the hp drops by exactly 2.
            Assert.True(Hit(e.pos + new Vector2(1f, 0f)));
            for (int i = 0; i < e.cfg.armorHits; i++) { Assert.False(Hit(run.Player.pos)); }
            Assert.True(e.armorBroken);
            Assert.True(Hit(run.Player.pos));
            Assert.Equal(e.maxHp - 2f, e.hp, 3);
        });

        [Fact]
        public void FlyerSwaysAcrossItsPathToTheHero() => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy e = Near(s, "flyer", 6f);
            float sway = 0f;
            // Tracks the largest sideways offset until the flyer reaches the hero; it must exceed
            // half the wave amplitude.
            Runs.Until(s, () => { sway = Mathf.Max(sway, Mathf.Abs(e.pos.y - hero.pos.y)); return hero.hearts < 2; }, 4f);
            Assert.True(sway > e.cfg.waveAmplitude * 0.5f);
        });

        [Fact]
        public void ShadowReappearsNearerTheHero() => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy e = Near(s, "shadow", 6f);
            e.Slow(1f, 99f);                                    // it cannot walk, only vanish
            s.Play(e.cfg.teleportInterval + 0.1f);
            // Starting 6 units away, one teleport leaves it 6 − teleportDistance away, so 4 for a
            // distance of 2.
            Assert.Equal(6f - e.cfg.teleportDistance, (e.pos - hero.pos).magnitude, 2);
        });

        [Fact]
        public void BruteStandsUnderItsTelegraphThenDashesItsDistanceIntoTheHero() => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy e = Near(s, "brute", 11f);
            EnemyConfig cfg = e.cfg;
            // State 1 is the telegraph. Just before it ends, the brute hasn't moved and the hero
            // is unhurt.
            Runs.Until(s, () => e.state == 1, cfg.attackInterval + 0.1f);
            Vector2 at = e.pos;
            s.Play(cfg.telegraph - 0.05f);
            Assert.Equal((at, 2), (e.pos, hero.hearts));
            Runs.Until(s, () => e.state == 2, 0.1f);
            s.Step();
            // One step into state 2, its speed equals dashSpeed; it then travels dashDistance,
            // within 0.2, and takes a heart.
            Assert.Equal(cfg.dashSpeed, e.vel.magnitude, 2);
            Runs.Until(s, () => e.state == 0, 1f);
            Assert.Equal(cfg.dashDistance, (e.pos - at).magnitude, 0.2f);
            Assert.Equal(1, hero.hearts);
        });

        [Fact]
        public void SplitterLeavesTwoCrawlers() => Quiet(s =>
        {
            RunController run = s.Run;
            Enemy e = Near(s, "splitter", 4f);
            Vector2 at = e.pos;
            run.Enemies.Damage(e, new DamageInfo { amount = 1e6f, source = -1, from = at });
            s.Step();
            // One step after the kill, exactly two live crawlers are within 1 unit of where the
            // splitter died.
            Assert.Equal(2, run.Enemies.Active.Count(c => c.alive && c.cfg.id == "crawler" && (c.pos - at).magnitude < 1f));
        });

        [Fact]
        public void EnemiesUnderTheBannerRunFaster() => Quiet(s =>
        {
            Near(s, "bannerman", 6f);
            // The near crawler starts beside the bannerman and the far one on the hero's other
            // side; their speeds must differ by the factor 1 + RallySpeedBonus.
            Enemy near = Near(s, "crawler", 6f, 1.5f), far = Near(s, "crawler", -6f);
            s.Play(0.1f);
            Assert.Equal(far.vel.magnitude * (1f + Enemy.RallySpeedBonus), near.vel.magnitude, 2);
        });

        // The landing takes a heart from the hero on its spot; its wave, from one standing off it,
        // unless a dash carries the hero through the front.
        [Theory]
        [InlineData(0f, false, 1)]
        [InlineData(3f, false, 1)]
        [InlineData(3f, true, 2)]
        public void LeaperLandsOnTheHerosSpotAndItsWaveHurtsUnlessTheHeroDashes(float off, bool dash, int hearts) => Quiet(s =>
        {
            Player hero = s.Run.Player;
            Enemy e = Near(s, "leaper", 3f);
            e.Slow(1f, 99f);                                    // it cannot walk, only leap
            EnemyConfig cfg = e.cfg;
            // Waits until the leap is within 0.05 s of landing.
            Runs.Until(s, () => e.state == 2 && e.t0 > cfg.leapTime - 0.05f, cfg.attackInterval + cfg.telegraph + cfg.leapTime);
            Assert.Equal(2, hero.hearts);
            Vector2 away = (hero.pos - e.v1).sqrMagnitude > 0.01f ? (hero.pos - e.v1).normalized : new Vector2(1f, 0f);
            // The hero is put at least `off` units from the landing point v1. With off 0 the hero
            // keeps the current distance, and if it already stands on v1 it is moved along (1, 0)
            // instead.
            hero.pos = e.v1 + away * Mathf.Max(off, (hero.pos - e.v1).magnitude);
            // Facing the landing point makes the dash go through the wave's front.
            hero.lastDir = -away;
            if (dash) { s.Tap(Key.Space); }
            s.Play(0.6f);
            Assert.Equal(hearts, hero.hearts);
        });
    }
}
