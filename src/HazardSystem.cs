using System;
using UnityEngine;

namespace Teeth
{
    // Hazards on the floor: falling teeth and spit puddles.
    public class HazardSystem
    {
        public HazardSystem(RunController run)
        {
            throw new NotImplementedException();
        }

        public static Color PuddleColor(float fresh) => throw new NotImplementedException();

        public void DropTooth(Vector2 at, float delay, float radius) => throw new NotImplementedException();
        public void Tick(float dt) => throw new NotImplementedException();
        public void ClearEnemy() => throw new NotImplementedException();
    }
}
