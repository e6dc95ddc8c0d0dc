using System.Linq;
using Teeth.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Random = UnityEngine.Random;

namespace Teeth.Tests
{
    // The archetypes' enchanted cells and the altar's dash and pickup nodes, in runs played through the host.
    public class EnchantAndAltarNodeTests
    {
        // A new game with the altar node bought, or the archetype at level 3 with knuckles (two cells
        // wide) at the given cells; nothing else on the grid.
        static Session Start(string node, string archetype = null, params Vector2Int[] cells)
        {
            TestData.Fresh();
            Profile.Data.controlsTaught = true;
            if (node != null) Profile.Data.altarNodes.Add(node);
            if (archetype != null)
            {
                Assert.True(Archetypes.Select(GameDatabase.I.Archetype(archetype)));
                Archetypes.AddXp(2000);
                Backpack.OpenAll();
            }
            foreach (ItemData d in Profile.Data.items) d.onGrid = false;
            foreach (Vector2Int c in cells) Assert.True(Backpack.Place(Profile.AddItem("knuckles", 1), c.x, c.y, 0));
            Random.InitState(7);
            Session s = TestData.Run();
            s.Run.Player.hearts = 99;
            return s;
        }

        // Tough stunned crawlers round the hero; the damage each weapon dealt them in a second.
        static float[] Dealt(Session s)
        {
            RunController run = s.Run;
            var foes = Enumerable.Range(0, 4).Select(i =>
            {
                Enemy e = run.Enemies.Spawn(run.Db.Enemy("crawler"), run.Player.pos + Geo.Dir(i * 90f) * 1.2f, 100f);
                e.stun = 99f;
                return e;
            }).ToList();
            s.Play(1f);
            Assert.Equal(foes.Sum(e => e.maxHp - e.hp), run.Stats.bySource.Values.Sum(w => w.damage), 2);
            return run.Weapons.weapons.Select(w => run.Stats.bySource[w.index].damage).ToArray();
        }

        [Fact]
        public void AWeaponOnTheSuperiorityCellAttacksTwiceAsOften()
        {
            float off = Dealt(Start(null, "warrior", new Vector2Int(1, 1)))[0];
            float on = Dealt(Start(null, "warrior", new Vector2Int(2, 2)))[0];
            Assert.True(off > 0f);
            Assert.Equal(2f * off, on, 2);
        }

        // The second weapon never fires on its own: each of the first's attacks sets it off once,
        // and its forced attack sets off nothing back.
        [Fact]
        public void AnAttackOnAResonanceCellSetsOffTheWeaponOnTheOtherOnce()
        {
            Session s = Start(null, "hunter", new Vector2Int(0, 1), new Vector2Int(4, 1));
            s.Run.Weapons.weapons[1].timer = 99f;
            float[] dealt = Dealt(s);
            Assert.True(dealt[0] > 0f);
            Assert.Equal(dealt[0], dealt[1], 2);
        }

        [Fact]
        public void LightFeetShortenTheDashCooldown()
        {
            Session s = Start("light_feet");
            float cooldown = s.Run.Db.player.dashCooldown * 0.75f;
            s.Tap(Key.Space);
            s.Play(cooldown - 0.1f);
            Assert.Equal(0, s.Run.Player.dashes);
            s.Play(0.2f);
            Assert.Equal(1, s.Run.Player.dashes);
        }

        [Fact]
        public void LongDashCarriesTheHeroFarther()
        {
            Session s = Start("long_dash");
            PlayerConfig cfg = s.Run.Db.player;
            s.Tap(Key.Space);
            s.Play(cfg.dashDuration + 0.05f);
            Assert.Equal(cfg.dashDistance + 1f, s.Run.Player.pos.x, 0.01f);
        }

        // The drops scatter from 2.2 units off to no nearer than 1.78, beyond the base reach of 1.5.
        [Fact]
        public void MagnetPicksUpDropsFromFarther()
        {
            Session s = Start("magnet");
            RunController run = s.Run;
            Assert.Equal(1.5f, run.Db.player.pickupRadius);
            Enemy e = run.Enemies.Spawn(run.Db.Enemy("crawler"), run.Player.pos + new Vector2(2.2f, 0f), 1f);
            run.Enemies.Damage(e, new DamageInfo { amount = 1000f, source = -1, from = e.pos });
            s.Play(1.5f);
            Assert.True(run.Loot.souls > 0);
        }
    }
}
