/*
 * Checks how projectiles and falling teeth behave inside a live Session. Each test calls Start
 * first, since it resets the profile through TestData.Fresh, fixes the random seed and holds the
 * knife's own timer, so the only hero shots in flight are the ones a test fires. Foe places
 * stunned crawlers at offsets from the hero, Throw fires knife shots along a line, and Play
 * advances time. Damage is then read through Lost, or hits through the hero's heart count. Enemy
 * shots, tracked flasks and teeth are made directly on the run's projectile and hazard systems.
 */
using Teeth;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Teeth.Tests
{
    public class ProjectileTests
    {
        /// <summary>
        /// Unit steps along x and y; foes are placed at multiples of these, so each line of fire
        /// holds enemies at known distances.
        /// </summary>
        static readonly Vector2 Right = new Vector2(1f, 0f), Up = new Vector2(0f, 1f);

        // A run with the knife alone on the grid, held from throwing on its own.
        static Session Start(out WeaponInstance knife)
        {
            TestData.Fresh();
            Profile.Data.controlsTaught = true;
            Profile.RemoveItem(Profile.Data.items.Find(d => d.id == "knuckles"));
            // A fixed seed makes spawns and random rolls repeat between test runs.
            Random.InitState(7);
            Session s = TestData.Run();
            // Null when the run built no weapon; the first test asserts against that case before
            // using it.
            knife = s.Run.Weapons.weapons.Count > 0 ? s.Run.Weapons.weapons[0] : null;
            // A timer this large keeps the knife from firing by itself within any test's Play
            // span, so every hit counted comes from Throw.
            if (knife != null) knife.timer = 1e6f;
            return s;
        }

        static Enemy Foe(Session s, Vector2 offset)
        {
            // The third argument is the hp multiplier (RulesTests checks maxHp against it), so 100
            // leaves the crawler far too tough to die from the few hits dealt here.
            var e = s.Run.Enemies.Spawn(GameDatabase.I.enemies.Find(c => c.id == "crawler"), s.Run.Player.pos + offset, 100f);
            // A long stun keeps the crawler where it was put during Play, so its distance along
            // the line of fire stays fixed.
            e.stun = 100f;
            return e;
        }

        /// <summary>
        /// Fires from the hero's current position along dir with the given range; pierce and
        /// fixedDamage are left for the caller to set on the returned shot.
        /// </summary>
        static HeroProjectile Throw(Session s, WeaponInstance w, Vector2 dir, float range)
        {
            Vector2 at = s.Run.Player.pos;
            return s.Run.Projectiles.SpawnHero(w, new AttackInfo { origin = at, dir = dir }, at, dir, 14f, range,
                null, Shapes.Diamond, new Vector2(0.5f, 0.16f), false);
        }

        /// <summary>
        /// Measured against max hp, so it gives damage taken whatever the foe's starting hp.
        /// </summary>
        static float Lost(Enemy e) => e.maxHp - e.hp;

        [Fact]
        public void HeroShotPiercesOrStopsAtTheFirstEnemyAndEndsAtItsRange()
        {
            var s = Start(out var knife);
            Assert.NotNull(knife);
            // Right line: a at 1.5 and b at 2.5 lie inside the range of 4, far at 6 lies beyond
            // it.
            Enemy a = Foe(s, Right * 1.5f), b = Foe(s, Right * 2.5f), far = Foe(s, Right * 6f);
            // Up line: first at 1.5 stands in front of behind at 2.5, and both lie within range.
            Enemy first = Foe(s, Up * 1.5f), behind = Foe(s, Up * 2.5f);
            var p = Throw(s, knife, Right, 4f);
            // The right shot pierces and deals a fixed 3, so a and b should each lose exactly 3.
            p.pierce = true;
            p.fixedDamage = 3f;
            // The up shot is plain, with no pierce and no fixed damage.
            Throw(s, knife, Up, 4f);
            s.Play(0.8f);

            Assert.Equal(3f, Lost(a), 3);                         // each enemy in the line once, the fixed amount
            Assert.Equal(3f, Lost(b), 3);
            Assert.Equal(0f, Lost(far));                          // past the range
            Assert.Equal(knife.Damage, Lost(first), 3);          // a plain hit, the knife's level damage
            Assert.Equal(0f, Lost(behind));                       // a plain shot stops at the first
        }

        [Fact]
        public void HeroShotPassesOverAnEnemyOutsideTheRing()
        {
            var s = Start(out var knife);
            VortexSystem v = s.Run.Vortex;
            // Foe adds the offset to the hero's position, so the hero's position is taken off
            // here; the foe ends one unit outside the ring, measured from its centre C.
            Enemy dark = Foe(s, v.C + Right * (v.Radius + 1f) - s.Run.Player.pos);
            // The precondition: an enemy outside the ring is not visible.
            Assert.False(s.Run.Enemies.Visible(dark));
            // The range reaches two units past the foe, so a miss can only come from the ring
            // rule, not from the shot running out.
            Throw(s, knife, Right, v.Radius + 3f);
            s.Play(1f);
            Assert.Equal(0f, Lost(dark));
        }

        [Fact]
        public void EnemyShotMissesADashingHeroAndHurtsAStillOne()
        {
            var s = Start(out _);
            var shots = s.Run.Projectiles;
            int hearts = s.Run.Player.hearts;
            // The dash is confirmed as started before the shot is placed.
            s.Tap(Key.Space);
            Assert.True(s.Run.Player.Dashing);
            // A still shot placed right on the hero, so any hit during the dash would count at
            // once.
            shots.SpawnEnemy(s.Run.Player.pos, Vector2.zero, 0.3f);
            s.Play(0.4f);
            Assert.Equal(hearts, s.Run.Player.hearts);
            Assert.Equal(1, shots.EnemyCount);                    // it went through and flies on

            // Starts 2 units right and moves left at 6 a second, so it reaches the hero after the
            // dash is over.
            shots.SpawnEnemy(s.Run.Player.pos + Right * 2f, Right * -6f, 0.25f);
            s.Play(0.5f);
            Assert.Equal(hearts - 1, s.Run.Player.hearts);
            Assert.Equal(1, shots.EnemyCount);                    // the hit is spent
        }

        [Fact]
        public void HeroShotStopsATrackedFlaskAndIsSpentOnIt()
        {
            var s = Start(out var knife);
            // Built by hand and only tracked, yet hero shots can still strike it.
            var flask = new EnemyShot { alive = true, pos = s.Run.Player.pos + Right * 1.5f, radius = 0.35f };
            s.Run.Projectiles.TrackFlask(flask);
            // On the same line behind the flask, so it stays unhurt only if the knife is spent on
            // the flask.
            Enemy behind = Foe(s, Right * 2.5f);
            Throw(s, knife, Right, 4f);
            s.Play(0.5f);
            Assert.False(flask.alive);
            Assert.Equal(0f, Lost(behind));
        }

        [Fact]
        public void ToothIsTelegraphedThenBitesOnlyWithinItsRadius()
        {
            var s = Start(out _);
            int hearts = s.Run.Player.hearts;
            // The far tooth lands two units off the hero; the unchanged heart count at 0.5 s shows
            // that is outside its bite.
            s.Run.Hazards.DropTooth(s.Run.Player.pos + Right * 2f, 0.2f, 0.7f);
            // The near tooth lands on the hero's spot but later, so between the 0.5 s and 0.7 s
            // checks it is the only change.
            s.Run.Hazards.DropTooth(s.Run.Player.pos, 0.6f, 0.7f);
            s.Play(0.5f);
            Assert.Equal(hearts, s.Run.Player.hearts);            // the far one landed, the near one still falls
            s.Play(0.2f);
            // Exactly one heart lost: only the near tooth bit.
            Assert.Equal(hearts - 1, s.Run.Player.hearts);
        }

        [Fact]
        public void ClearEnemyDropsShotsFlasksAndFallingTeeth()
        {
            var s = Start(out _);
            int hearts = s.Run.Player.hearts;
            Vector2 at = s.Run.Player.pos;
            var flask = new EnemyShot { alive = true, pos = at + Up * 3f, radius = 0.35f };
            s.Run.Projectiles.TrackFlask(flask);
            s.Run.Projectiles.SpawnEnemy(at + Right * 2f, Right * -6f, 0.25f);
            s.Run.Hazards.DropTooth(at, 0.3f, 0.7f);
            // The two systems each have their own ClearEnemy; both are called so shots, flasks and
            // teeth all go.
            s.Run.Projectiles.ClearEnemy();
            s.Run.Hazards.ClearEnemy();
            Assert.Equal(0, s.Run.Projectiles.EnemyCount);
            Assert.False(flask.alive);
            // Playing past when the tooth and the shot would reach the hero shows they were
            // removed, not just hidden.
            s.Play(0.6f);
            Assert.Equal(hearts, s.Run.Player.hearts);
        }
    }
}
