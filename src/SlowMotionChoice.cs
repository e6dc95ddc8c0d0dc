/*
 * Runs one shrine choice under slowed time: Begin stores the run and shows the key hint, Tick is
 * called each frame until it returns true, and End hides the hint.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Teeth
{
    // The slow-motion shrine choice: time slows while the 1/2/3 keys pick a reward until the
    // answer window runs out.
    public class SlowMotionChoice : IShrineChoice
    {
        private RunController m_Run;
        private ShrineSystem m_Shrines;
        private Vector2 m_At;
        private float m_Left;

        public float TimeScale => m_Shrines.Config.slowMotionScale;

        public void Begin(RunController run, ShrineSystem shrines, Vector2 at)
        {
            m_Run = run;
            m_Shrines = shrines;
            m_At = at;
            m_Left = shrines.Config.slowMotionChoiceTime;
            run.Hud?.ShowShrineKeys(true);
        }

        public bool Tick(float dt, float unscaledDt)
        {
            // Counts down in unscaled time, so the window lasts its configured real seconds
            // however slow the game runs; the HUD gets the remaining fraction, 1 down to 0.
            m_Left -= unscaledDt;
            m_Run.Hud?.SetShrineKeysTimer(m_Left / m_Shrines.Config.slowMotionChoiceTime);
            Keyboard k = Keyboard.current;
            if (k != null)
            {
                // Checked in order 1, 2, 3, so if several are pressed the same frame the lower
                // number wins; the reward lands at the player's position.
                if (k.digit1Key.wasPressedThisFrame || k.numpad1Key.wasPressedThisFrame) return Pick(ShrineReward.Damage);
                if (k.digit2Key.wasPressedThisFrame || k.numpad2Key.wasPressedThisFrame) return Pick(ShrineReward.Time);
                if (k.digit3Key.wasPressedThisFrame || k.numpad3Key.wasPressedThisFrame) return Pick(ShrineReward.Chaos);
            }
            return m_Left <= 0f; // time out → no reward
        }

        private bool Pick(ShrineReward r)
        {
            m_Shrines.Apply(r, m_Run.Player.pos);
            return true;
        }

        public void End() => m_Run.Hud?.ShowShrineKeys(false);
    }
}
