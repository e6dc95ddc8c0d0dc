using System;
using UnityEngine;

namespace Teeth
{
    // A leaper: crouches, jumps onto a spot and hurts the hero where it lands.
    public class LeaperBehaviour : EnemyBehaviour
    {
        public static Vector2 LandingPoint(RunController run, Vector2 target, float radius) => throw new NotImplementedException();

        public static void Land(RunController run, Enemy e, Vector2 at, float radius, float waveRadius, float waveSpeed, string source)
        {
            throw new NotImplementedException();
        }
    }
}
