using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Teeth
{
    // Souls and coins lying on the ground until the hero comes near; then they fly to the hero
    // and are credited when they arrive.
    public class LootDrops
    {
        private const float Settle = 0.3f;
        private const float FlySpeed = 5f;
        private const float FlyAcceleration = 25f;
        private const float Reach = 0.3f;

        private class Drop
        {
            public SpriteObj view;
            public Currency currency;
            public int value;
            public Vector2 pos;
            public Vector2 vel;
            public float t;
            public float flight = -1f;
        }

        private readonly RunController m_Run;
        private readonly List<Drop> m_Drops = new List<Drop>();

        public LootDrops(RunController run)
        {
            m_Run = run;
        }

        // The amount is shared out over at most maxParticles pieces, scattered around the spot.
        public void Spawn(Vector2 at, Currency currency, int amount, int maxParticles, bool big)
        {
            if (amount <= 0) { return; }
            int count = Mathf.Clamp(maxParticles, 1, amount);
            Sprite sprite = currency == Currency.Souls ? Props.Soul : Props.Coin;
            Color color = Props.Tint(sprite, currency == Currency.Souls ? Palette.Soul : Palette.PaleGold);
            for (int i = 0; i < count; i++)
            {
                Drop drop = new Drop
                {
                    currency = currency,
                    value = amount / count + (i < amount % count ? 1 : 0),
                    pos = at,
                    vel = Random.insideUnitCircle * (big ? 4f : 2.5f),
                    view = m_Run.Pool.Get(sprite, color, 9)
                };
                drop.view.SetScale(big ? 0.3f : 0.2f);
                drop.view.Position = at;
                m_Drops.Add(drop);
            }
        }

        public void Tick(float dt)
        {
            Vector2 hero = m_Run.Player.pos;
            float reach = m_Run.Db.player.pickupRadius;
            for (int i = m_Drops.Count - 1; i >= 0; i--)
            {
                Drop drop = m_Drops[i];
                drop.t += dt;
                if (drop.flight < 0f)
                {
                    drop.pos += drop.vel * dt;
                    drop.vel *= Mathf.Exp(-6f * dt);
                    if (drop.t >= Settle && (drop.pos - hero).sqrMagnitude <= reach * reach) { drop.flight = 0f; }
                }
                else
                {
                    drop.flight += dt;
                    Vector2 to = hero - drop.pos;
                    float step = (FlySpeed + drop.flight * FlyAcceleration) * dt;
                    if (to.magnitude <= step + Reach)
                    {
                        Credit(drop);
                        m_Drops.RemoveAt(i);
                        continue;
                    }
                    drop.pos += to.normalized * step;
                }
                drop.view.Position = drop.pos;
            }
        }

        // Everything on the ground flies to the hero (after a boss falls).
        public void CollectAll()
        {
            foreach (Drop drop in m_Drops)
            {
                if (drop.flight < 0f) { drop.flight = 0f; }
            }
        }

        // At the run's end what is already flying is credited; what still lies on the ground is
        // credited only after a victory and is lost otherwise.
        public void Finish(bool won)
        {
            foreach (Drop drop in m_Drops)
            {
                if (won || drop.flight >= 0f) { Credit(drop); }
                else { m_Run.Pool.Release(drop.view); }
            }
            m_Drops.Clear();
        }

        private void Credit(Drop drop)
        {
            m_Run.Pool.Release(drop.view);
            m_Run.Credit(drop.currency, drop.value);
        }
    }
}
