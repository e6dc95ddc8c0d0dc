using System;
using UnityEngine;

namespace Teeth
{
    // Souls and coins flying from where they were earned to the counters.
    public class RewardFx
    {
        public RewardFx(RunController run)
        {
            throw new NotImplementedException();
        }

        public void Emit(Vector2 at, Currency currency, int amount, int maxParticles, bool big) => throw new NotImplementedException();
        public void Tick(float dt) => throw new NotImplementedException();
        public void Flush() => throw new NotImplementedException();
    }
}
