using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Teeth
{
    // Souls and coins flying from where they were earned to the hero, credited as they arrive.
    public class RewardFx
    {
        private const float Spread = 0.35f;
        private const float FlySpeed = 6f;
        private const float FlyAcceleration = 30f;
        private const float Reach = 0.3f;

        private class Bit
        {
            public SpriteObj view;
            public Currency currency;
            public int value;
            public Vector2 pos;
            public Vector2 vel;
            public float t;
            public float delay;
        }

        private readonly RunController m_Run;
        private readonly List<Bit> m_Bits = new List<Bit>();

        public RewardFx(RunController run)
        {
            m_Run = run;
        }

        // The amount is shared out over at most maxParticles bits, so every unit is credited.
        public void Emit(Vector2 at, Currency currency, int amount, int maxParticles, bool big)
        {
            if (amount <= 0) { return; }
            int count = Mathf.Clamp(maxParticles, 1, amount);
            Sprite sprite = currency == Currency.Souls ? Props.Soul : Props.Coin;
            Color color = Props.Tint(sprite, currency == Currency.Souls ? Palette.Soul : Palette.PaleGold);
            for (int i = 0; i < count; i++)
            {
                Bit bit = new Bit
                {
                    currency = currency,
                    value = amount / count + (i < amount % count ? 1 : 0),
                    pos = at,
                    vel = Random.insideUnitCircle * (big ? 7f : 4f),
                    delay = Spread * Random.Range(0.6f, 1f),
                    view = m_Run.Pool.Get(sprite, color, Layer.FxHighlight)
                };
                bit.view.SetScale(big ? 0.32f : 0.22f);
                bit.view.Position = at;
                m_Bits.Add(bit);
            }
        }

        // A bit bursts out, then homes on the hero ever faster.
        public void Tick(float dt)
        {
            Vector2 hero = m_Run.Player.pos;
            for (int i = m_Bits.Count - 1; i >= 0; i--)
            {
                Bit bit = m_Bits[i];
                bit.t += dt;
                if (bit.t < bit.delay)
                {
                    bit.pos += bit.vel * dt;
                    bit.vel *= Mathf.Exp(-6f * dt);
                }
                else
                {
                    Vector2 to = hero - bit.pos;
                    float step = (FlySpeed + (bit.t - bit.delay) * FlyAcceleration) * dt;
                    if (to.magnitude <= step + Reach)
                    {
                        Credit(bit);
                        m_Bits.RemoveAt(i);
                        continue;
                    }
                    bit.pos += to.normalized * step;
                }
                bit.view.Position = bit.pos;
            }
        }

        public void Flush()
        {
            foreach (Bit bit in m_Bits) { Credit(bit); }
            m_Bits.Clear();
        }

        private void Credit(Bit bit)
        {
            m_Run.Pool.Release(bit.view);
            m_Run.Credit(bit.currency, bit.value);
        }
    }
}
