using UnityEngine;

namespace Teeth
{
    // Souls and coins lying on the ground until the hero comes near; then they fly to the hero
    // and are credited when they arrive (RewardFx's flight, a little slower).
    public class LootDrops : RewardFx
    {
        public LootDrops(RunController run) : base(run, 5f, 25f) { }

        // The amount is shared out over at most maxParticles pieces, scattered around the spot.
        public void Spawn(Vector2 at, Currency currency, int amount, int maxParticles, bool big)
        {
            Add(at, currency, amount, maxParticles, big ? 4f : 2.5f, big ? 0.3f : 0.2f, 9, true);
        }
    }
}
