using System;
using UnityEngine;

namespace Teeth
{
    // Souls and coins lying on the ground until the hero comes near.
    public class LootDrops
    {
        public LootDrops(RunController run)
        {
            throw new NotImplementedException();
        }

        public void Spawn(Vector2 at, Currency currency, int amount, int maxParticles, bool big) => throw new NotImplementedException();
        public void Tick(float dt) => throw new NotImplementedException();
        public void CollectAll() => throw new NotImplementedException();
        public void Finish(bool won) => throw new NotImplementedException();
    }
}
