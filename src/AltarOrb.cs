using UnityEngine;

namespace Teeth
{
    // A reward sphere around a shrine's altar.
    public class AltarOrb
    {
        private readonly SpritePool m_Pool;
        private readonly SpriteObj m_Glow, m_Body, m_Icon;
        private readonly Color m_GlowColor, m_Color;
        private readonly float m_Size;

        public AltarOrb(SpritePool pool, string art, Sprite icon, Color glow, Color color, Vector2 at, float radius)
        {
            m_Pool = pool;
            m_GlowColor = glow;
            Sprite body = Art.Or("World/Arena/" + art, Shapes.Circle);
            m_Color = Props.Tint(body, color);
            m_Size = radius * 2f;
            m_Glow = pool.Get(Shapes.Glow, glow, 12);
            m_Body = pool.Get(body, m_Color, 13);
            // Drawn art carries its own symbol; a placeholder circle gets the icon on top.
            m_Icon = Props.IsArt(body) ? null : pool.Get(icon, Palette.Background, 14);
            m_Glow.Position = m_Body.Position = at;
            if (m_Icon != null) { m_Icon.Position = at; }
            Update(1f, 1f);
        }

        // Three places a distance from the altar, a third of a turn apart, turned until all
        // lie inside the ring and clear of obstacles; failing that, pulled inside the ring.
        public static Vector2[] Places(RunController run, Vector2 at, float distance, float radius)
        {
            VortexSystem v = run.Vortex;
            Vector2[] places = new Vector2[3];
            for (int turn = 0; turn < 24; turn++)
            {
                bool clear = true;
                for (int i = 0; i < 3; i++)
                {
                    places[i] = at + Geo.Dir(90f + turn * 15f + i * 120f) * distance;
                    clear &= v.Inside(places[i], radius) && !run.Arena.Blocked(places[i], radius);
                }
                if (clear) { return places; }
            }
            for (int i = 0; i < 3; i++)
            {
                Vector2 p = at + Geo.Dir(90f + i * 120f) * distance;
                run.Arena.Resolve(ref p, radius);
                places[i] = v.PullInside(p, radius);
            }
            return places;
        }

        public void Update(float pulse, float alpha)
        {
            m_Glow.SetScale(m_Size * 2.2f * pulse);
            m_Body.SetScale(m_Size * pulse);
            m_Glow.sr.color = Palette.WithAlpha(m_GlowColor, m_GlowColor.a * alpha);
            m_Body.sr.color = Palette.WithAlpha(m_Color, alpha);
            if (m_Icon == null) { return; }
            m_Icon.SetScale(m_Size * 0.55f * pulse);
            m_Icon.sr.color = Palette.WithAlpha(Palette.Background, alpha);
        }

        public void Release()
        {
            m_Pool.Release(m_Glow);
            m_Pool.Release(m_Body);
            m_Pool.Release(m_Icon);
        }
    }
}
