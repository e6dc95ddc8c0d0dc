using System;
using UnityEngine;

namespace Teeth
{
    // A heart dropped by an enemy, gone after its lifetime.
    public class HeartPickup : ArenaObject
    {
        public HeartPickup(RunController run, Vector2 at, float lifetime)
        {
            throw new NotImplementedException();
        }
    }
}
