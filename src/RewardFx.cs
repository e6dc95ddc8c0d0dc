using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Teeth
{
    // Souls and coins flying from where they were earned to the hero, credited as they arrive.
    // Lying bits (LootDrops) wait on the ground until the hero comes near, then fly the same way.
    public class RewardFx
    {
        private const float Spread = 0.35f;
        private const float Settle = 0.3f;
        private const float Reach = 0.3f;

        private class Bit
        {
            public SpriteObj view;
            public Currency currency;
            public int value;
            public Vector2 pos;
            public Vector2 vel;
            public float t;
            // When the bit starts homing on its clock t; infinite while it lies on the ground.
            public float delay;

            public bool Lying => float.IsPositiveInfinity(delay);
        }

        private readonly RunController m_Run;
        private readonly float m_FlySpeed;
        private readonly float m_FlyAcceleration;
        private readonly List<Bit> m_Bits = new List<Bit>();

        public RewardFx(RunController run) : this(run, 6f, 30f) { }

        protected RewardFx(RunController run, float flySpeed, float flyAcceleration)
        {
            m_Run = run;
            m_FlySpeed = flySpeed;
            m_FlyAcceleration = flyAcceleration;
        }

        public void Emit(Vector2 at, Currency currency, int amount, int maxParticles, bool big)
        {
            Add(at, currency, amount, maxParticles, big ? 7f : 4f, big ? 0.32f : 0.22f, Layer.FxHighlight, false);
        }

        // The amount is shared out over at most maxParticles bits, so every unit is credited.
        protected void Add(Vector2 at, Currency currency, int amount, int maxParticles, float burst, float scale, int order, bool lying)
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
                    vel = Random.insideUnitCircle * burst,
                    delay = lying ? float.PositiveInfinity : Spread * Random.Range(0.6f, 1f),
                    view = m_Run.Pool.Get(sprite, color, order)
                };
                bit.view.SetScale(scale);
                bit.view.Position = at;
                m_Bits.Add(bit);
            }
        }

        // A bit bursts out, then homes on the hero ever faster; a lying bit lifts once it has
        // settled and the hero is within pickup reach.
        public void Tick(float dt)
        {
            Vector2 hero = m_Run.Player.pos;
            float reach = m_Run.Db.player.pickupRadius + Profile.AltarSum(AltarEffect.PickupRadius);
            for (int i = m_Bits.Count - 1; i >= 0; i--)
            {
                Bit bit = m_Bits[i];
                bit.t += dt;
                if (bit.t < bit.delay)
                {
                    bit.pos += bit.vel * dt;
                    bit.vel *= Mathf.Exp(-6f * dt);
                    if (bit.Lying && bit.t >= Settle && (bit.pos - hero).sqrMagnitude <= reach * reach) { Lift(bit); }
                }
                else
                {
                    Vector2 to = hero - bit.pos;
                    float step = (m_FlySpeed + (bit.t - bit.delay) * m_FlyAcceleration) * dt;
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

        // Everything on the ground flies to the hero (after a boss falls).
        public void CollectAll()
        {
            foreach (Bit bit in m_Bits)
            {
                if (bit.Lying) { Lift(bit); }
            }
        }

        public void Flush() => Finish(true);

        // At the run's end what is already flying is credited; what still lies on the ground is
        // credited only after a victory and is lost otherwise.
        public void Finish(bool won)
        {
            foreach (Bit bit in m_Bits)
            {
                if (won || !bit.Lying) { Credit(bit); }
                else { m_Run.Pool.Release(bit.view); }
            }
            m_Bits.Clear();
        }

        // The flight starts now: from here t counts the flight time.
        private static void Lift(Bit bit)
        {
            bit.t = 0f;
            bit.delay = 0f;
        }

        private void Credit(Bit bit)
        {
            m_Run.Pool.Release(bit.view);
            m_Run.Credit(bit.currency, bit.value);
        }
    }
}
