using System;
using UnityEngine;

namespace Teeth
{
    // Hazards on the floor: falling teeth and spit puddles.
    public class HazardSystem
    {
        private readonly RunController m_Run;

        // No hazards lie on the floor until they are written (issue 6).
        public HazardSystem(RunController run)
        {
            m_Run = run;
        }

        public static Color PuddleColor(float fresh) => throw new NotImplementedException();

        public void DropTooth(Vector2 at, float delay, float radius) => throw new NotImplementedException();
        public void Tick(float dt) { }
        public void ClearEnemy() { }
    }
}
