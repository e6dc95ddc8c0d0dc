using System;
using UnityEngine;

namespace Teeth
{
    // Shared moves of the bosses: shot patterns, summons, turning and staying inside the ring.
    public abstract class BossBehaviour : EnemyBehaviour
    {
        protected static bool InSummonPhase(Enemy e) => throw new NotImplementedException();
        protected static void Face(Enemy e, Vector2 dir, float dt, float turnSpeed) => throw new NotImplementedException();
        protected static void Fan(RunController run, Vector2 at, Vector2 dir, int count, float spreadDegrees, float speed) => throw new NotImplementedException();
        protected static void Ring(RunController run, Vector2 at, int count, float speed, float offsetDegrees) => throw new NotImplementedException();
        protected static void Summon(RunController run, Enemy e, int count, float radius) => throw new NotImplementedException();
        protected static void KeepInsideRing(RunController run, Enemy e, float margin) => throw new NotImplementedException();
    }
}
