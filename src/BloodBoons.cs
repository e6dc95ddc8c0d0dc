/*
 * Turns each filled blood altar into three spheres and grants one boon when the hero touches a
 * sphere. Offer places three AltarOrb views at spots from AltarOrb.Places and queues them with
 * their positions. Tick, run each frame, pulses every queued set, and the first sphere within
 * reach of the hero is taken. Take applies the boon chosen by the sphere's index, then all three
 * spheres of that altar are released and the offer is dropped. Several altars' offers can wait at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The boons taken at blood altars, running for the rest of the run.
    public class BloodBoons
    {
        // Each speed boon adds this to the hero's speed.
        public const float SpeedBonus = 0.1f;
        // The three spheres of a full altar, in order: a heart, speed, a weapon level.
        private static readonly string[] k_Art = { "orb_heart", "orb_speed", "orb_level" };

        private readonly RunController m_Run;
        // The spheres of each full altar, until one of them is touched.
        private readonly List<(AltarOrb[] orbs, Vector2[] at)> m_Offers = new List<(AltarOrb[], Vector2[])>();

        public BloodBoons(RunController run)
        {
            m_Run = run;
        }

        public void Offer(Vector2 at)
        {
            ShrineConfig cfg = m_Run.Db.shrine;
            Vector2[] places = AltarOrb.Places(m_Run, at, cfg.sphereDistance, cfg.sphereRadius);
            AltarOrb[] orbs = new AltarOrb[3];
            for (int i = 0; i < 3; i++)
            {
                Sprite icon = i == 0 ? Shapes.Heart : i == 1 ? Shapes.Triangle : Shapes.Star;
                orbs[i] = new AltarOrb(m_Run.Pool, k_Art[i], icon, Palette.WithAlpha(Palette.Danger, 0.35f), Palette.Danger, places[i], cfg.sphereRadius);
            }
            m_Offers.Add((orbs, places));
        }

        public void Tick(float dt)
        {
            float reach = m_Run.Db.shrine.sphereRadius + m_Run.Player.Radius;
            // Walks the offers from the end, so RemoveAt(k) never skips the next offer.
            for (int k = m_Offers.Count - 1; k >= 0; k--)
            {
                (AltarOrb[] orbs, Vector2[] at) = m_Offers[k];
                for (int i = 0; i < 3; i++)
                {
                    orbs[i].Update(1f + 0.08f * Mathf.Sin(Time.time * 6f + i), 1f);
                    // Compares squared distances; reach adds the sphere and hero radii.
                    if ((m_Run.Player.pos - at[i]).sqrMagnitude >= reach * reach) { continue; }
                    Take(i, at[i]);
                    for (int j = 0; j < 3; j++) { orbs[j].Release(); }
                    m_Offers.RemoveAt(k);
                    // Stops checking this set, whose spheres are already released; index i follows
                    // k_Art and the icons, so 0 is a heart, 1 speed, 2 a weapon level.
                    break;
                }
            }
        }

        private void Take(int boon, Vector2 at)
        {
            Player player = m_Run.Player;
            if (boon == 0)
            {
                // At the heart cap nothing is added, but the toast still shows.
                if (player.hearts < HeartPickup.MaxHearts) { player.hearts++; }
                m_Run.Hud.Toast(Loc.T("Кровь: +1 сердце"));
            }
            else if (boon == 1)
            {
                player.boonSpeed += SpeedBonus;
                // SpeedBonus 0.1 shows as "+10%".
                m_Run.Hud.Toast(Loc.F("Кровь: скорость +{0:0}%", SpeedBonus * 100f));
            }
            else
            {
                // Only leveled weapons below the backpack's max level qualify; with none, nothing
                // levels and no toast shows, though the flash and sound still play.
                List<WeaponInstance> pool = m_Run.Weapons.weapons.FindAll(w => w.Config != null && !w.Config.noLevels && w.level < m_Run.Db.backpack.maxLevel);
                if (pool.Count > 0)
                {
                    WeaponInstance weapon = pool[Random.Range(0, pool.Count)];
                    weapon.level++;
                    m_Run.Hud.Toast(Loc.F("Кровь: {0} {1}", weapon.Name, ItemShapeElement.LevelText(weapon.level)));
                }
            }
            m_Run.Fx.Flash(at, 1.2f, Palette.WithAlpha(Palette.Danger, 0.6f), 0.3f, 16);
            Sfx.Play("upgrade", 0.6f, 0.8f, 0.02f);
        }
    }
}
