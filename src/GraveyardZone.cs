using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// A patch of graveyard ground that trails after the hero for one run;
    /// Contains tells whether a point lies inside it.
    /// </summary>
    public class GraveyardZone
    {
        readonly RunController m_Run;
        readonly SpriteObj     m_View;
        readonly float         m_Radius;
        Vector2 m_Pos;

        const float Follow = 1.6f;   // how fast the patch catches up with her

        public GraveyardZone(RunController run, float radius)
        {
            m_Run    = run;
            m_Radius = radius;
            // The patch starts centred on the hero.
            m_Pos    = run.Player.pos;

            // Falls back to a dark patch when the picture is missing.
            var sprite = Art.World("Arena/graveyard");
            m_View = sprite != null
                ? run.Pool.Get(sprite, Color.white, -9)
                : run.Pool.Get(Shapes.Circle, new Color(0.08f, 0.06f, 0.11f, 0.55f), -9);
            // The picture is scaled by the radius, the fallback circle by the diameter.
            m_View.SetScale(sprite != null ? radius : radius * 2f);
            m_View.Position = m_Pos;
        }

        /// <summary>
        /// A point exactly on the rim counts as inside.
        /// </summary>
        public bool Contains(Vector2 p) => (p - m_Pos).sqrMagnitude <= m_Radius * m_Radius;

        public void Tick(float dt)
        {
            // It eases toward the hero independent of frame rate; in one second it closes about
            // 80% of the gap (1 − e^−1.6).
            m_Pos = Vector2.Lerp(m_Pos, m_Run.Player.pos, 1f - Mathf.Exp(-Follow * dt));
            m_View.Position = m_Pos;
            m_View.SetAngle(m_Run.Enemies.Now * 4f);
        }
    }
}
