/*
 * Draws a capture ring from 24 pooled square dashes, all placed and hidden in the constructor. Set
 * then shows the first ones clockwise from the top, and Release returns every dash to the pool.
 */
using UnityEngine;

namespace Teeth
{
    // A ring arc that fills with a capture's progress.
    public class ArcProgress
    {
        // The ring is drawn as dashes, lit clockwise from the top as the fraction grows.
        private const int Dashes = 24;

        private readonly SpritePool m_Pool;
        private readonly SpriteObj[] m_Dashes = new SpriteObj[Dashes];

        public ArcProgress(SpritePool pool, Vector2 at, float radius, Color color)
        {
            m_Pool = pool;
            // Each dash takes 70% of its share of the circle, which leaves gaps; at radius 2, that
            // is 2π·2/24·0.7 ≈ 0.37.
            float length = 2f * Mathf.PI * radius / Dashes * 0.7f;
            for (int i = 0; i < Dashes; i++)
            {
                // Dash 0 sits at 82.5°, half a step clockwise of the top, and each later one sits
                // 15° further.
                float angle = 90f - 360f * (i + 0.5f) / Dashes;
                SpriteObj dash = pool.Get(Shapes.Square, color, 1);
                dash.Position = at + Geo.Dir(angle) * radius;
                // Turned to lie along the circle.
                dash.SetAngle(angle - 90f);
                dash.SetScale(length, 0.09f);
                dash.go.SetActive(false);
                m_Dashes[i] = dash;
            }
        }

        public void Set(float fraction)
        {
            // The fraction is clamped to 0..1, and the small epsilon keeps float error from losing
            // a dash; 0.5 lights 12.
            int lit = Mathf.FloorToInt(Mathf.Clamp01(fraction) * Dashes + 0.0001f);
            for (int i = 0; i < Dashes; i++) { m_Dashes[i].go.SetActive(i < lit); }
        }

        public void Release()
        {
            for (int i = 0; i < Dashes; i++) { m_Pool.Release(m_Dashes[i]); }
        }
    }
}
