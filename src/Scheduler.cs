using System;
using System.Collections.Generic;

namespace Teeth
{
    // Delayed actions on run time.
    public class Scheduler
    {
        private readonly List<(float at, Action action)> m_Items = new List<(float at, Action action)>();
        private float m_Now;

        public void After(float seconds, Action action)
        {
            m_Items.Add((m_Now + seconds, action));
        }

        public void Tick(float dt)
        {
            m_Now += dt;
            // Indexed loop: an action may schedule more; those due already run in this pass.
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i].at > m_Now) { continue; }
                Action action = m_Items[i].action;
                m_Items.RemoveAt(i--);
                action();
            }
        }
    }
}
