/*
 * Runs one shrine choice at normal speed: Begin places three pooled orbs around the altar, Tick
 * pulses them and takes the reward of the first orb the player overlaps, and End releases the
 * orbs. Hints pairs each orb's position with a localized description for display. Orb i, position
 * i and reward i belong together through the fixed k_Rewards order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Teeth
{
    // The shrine choice by spheres: three spheres appear around the altar and the player walks
    // into one to take its reward.
    public class SphereChoice : IShrineChoice
    {
        private static readonly ShrineReward[] k_Rewards = { ShrineReward.Damage, ShrineReward.Time, ShrineReward.Chaos };

        private readonly AltarOrb[] m_Spheres = new AltarOrb[3];
        private readonly Vector2[] m_Pos = new Vector2[3];
        private RunController m_Run;
        private ShrineSystem m_Shrines;
        private float m_Life;

        public float TimeScale => 1f;

        public void Begin(RunController run, ShrineSystem shrines, Vector2 at)
        {
            m_Run = run;
            m_Shrines = shrines;
            ShrineConfig cfg = shrines.Config;
            // Lifetime is counted in scaled dt, unlike the slow-motion choice, so slowed time
            // stretches it.
            m_Life = cfg.sphereLifetime;
            // Only the first three returned positions are used, one per reward.
            Vector2[] places = AltarOrb.Places(run, at, cfg.sphereDistance, cfg.sphereRadius);
            for (int i = 0; i < 3; i++)
            {
                m_Pos[i] = places[i];
                m_Spheres[i] = new AltarOrb(run.Pool, OrbArt(k_Rewards[i]), IconFor(k_Rewards[i]),
                                            Palette.WithAlpha(Palette.PaleGold, 0.35f), Palette.PaleGold, m_Pos[i], cfg.sphereRadius);
            }
        }

        private static string OrbArt(ShrineReward r)
        {
            switch (r)
            {
                case ShrineReward.Damage: return "orb_damage";
                case ShrineReward.Time: return "orb_time";
                default: return "orb_chaos";
            }
        }

        public static Sprite IconFor(ShrineReward r)
        {
            switch (r)
            {
                case ShrineReward.Damage: return Shapes.Diamond;
                case ShrineReward.Time: return Shapes.Ring;
                default: return Shapes.Star;
            }
        }

        public bool Tick(float dt, float unscaledDt)
        {
            m_Life -= dt;
            ShrineConfig cfg = m_Shrines.Config;
            for (int i = 0; i < 3; i++)
            {
                // Scale pulses 0.92 to 1.08, phase shifted by the index so the three orbs do not
                // pulse in step.
                float pulse = 1f + 0.08f * Mathf.Sin(Time.time * 6f + i);
                // In the last second each orb blinks, dim at 0.3 alpha for half of every 0.125 s
                // of remaining life.
                bool blink = m_Life < 1f && Mathf.Repeat(m_Life * 8f, 1f) < 0.5f;
                m_Spheres[i].Update(pulse, blink ? 0.3f : 1f);
                float reach = cfg.sphereRadius + m_Run.Player.Radius;
                // Checked in index order, so if the player overlaps two orbs at once the lower
                // index wins; the reward is applied at the orb's position.
                if ((m_Run.Player.pos - m_Pos[i]).sqrMagnitude < reach * reach)
                {
                    m_Shrines.Apply(k_Rewards[i], m_Pos[i]);
                    return true;
                }
            }
            return m_Life <= 0f; // walked away → no reward
        }

        public void End()
        {
            for (int i = 0; i < 3; i++) m_Spheres[i].Release();
        }

        public IEnumerable<(Vector2 at, string text)> Hints()
        {
            for (int i = 0; i < 3; i++) yield return (m_Pos[i], Describe(k_Rewards[i], m_Shrines.Config));
        }

        private static string Describe(ShrineReward r, ShrineConfig cfg)
        {
            switch (r)
            {
                // The percent is damageBonus times 100 with no decimals, e.g. 0.25 shows 25.
                case ShrineReward.Damage: return Loc.F("Увеличивает урон у оружий на {0:0}%", cfg.damageBonus * 100f);
                case ShrineReward.Time: return Loc.T("Даёт возможность пожить подольше");
                default: return Loc.T("Выпускает волны взрыва от героя, наносящие урон врагам");
            }
        }
    }
}
