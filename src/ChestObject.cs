/*
 * A chest that flies to its landing spot before it can be opened. Launch starts the flight from
 * one point to another. Tick advances it over FlightTime seconds, lifting the view above the
 * ground path, spinning it one full turn and playing a landing effect. After that CanPickUp is
 * true, and touching the chest hands it to the run's OpenChest.
 */
using UnityEngine;

namespace Teeth
{
    // A chest: launched to its spot, opened by touch.
    public class ChestObject : ArenaObject
    {
        private const float FlightTime = 0.6f;

        private Vector2 m_From;
        private Vector2 m_To;
        /// <summary>
        /// Starting at FlightTime means a chest never launched counts as landed and can be opened
        /// at once.
        /// </summary>
        private float m_Flight = FlightTime;
        private float m_Height;
        private float m_Age;

        public ChestObject(RunController run, Vector2 at)
        {
            pos = m_From = m_To = at;
            radius = 0.45f;
            view = run.Pool.Get(Props.Chest, Props.Tint(Props.Chest, Palette.PaleGold), 2);
            view.Position = at;
            view.SetScale(Size);
        }

        // It can only be opened once it has landed.
        public override bool CanPickUp => m_Flight >= FlightTime;

        private float Size => 0.8f * Props.Scale(Props.Chest, 1.2f);

        // Flies in an arc whose height grows with the distance.
        public void Launch(Vector2 from, Vector2 to)
        {
            pos = m_From = from;
            m_To = to;
            m_Flight = 0f;
            // A 4-unit flight gives a peak 2 units high.
            m_Height = 1f + 0.25f * (to - from).magnitude;
        }

        public override void Tick(RunController run, float dt)
        {
            m_Age += dt;
            if (m_Flight < FlightTime)
            {
                m_Flight = Mathf.Min(FlightTime, m_Flight + dt);
                float k = m_Flight / FlightTime;
                pos = Vector2.Lerp(m_From, m_To, k);
                // 4k(1−k) is 0 at both ends and 1 at k=0.5, so the view peaks at m_Height midway.
                view.Position = pos + Vector2.up * (m_Height * 4f * k * (1f - k));
                view.SetAngle(360f * k);
                if (k >= 1f)
                {
                    view.SetAngle(0f);
                    run.Fx.Ring(pos, 0.2f, 1.1f, Palette.PaleGold, 0.35f, 14);
                    run.Fx.Burst(pos, Palette.Bone, 6, 3f, 0.12f, 0.35f, 14);
                }
                return;
            }
            // A landed chest breathes so it catches the eye.
            view.Position = pos;
            view.SetScale(Size * (1f + 0.06f * Mathf.Sin(m_Age * 4f)));
        }

        public override void OnTouch(RunController run)
        {
            run.OpenChest(this);
        }
    }
}
