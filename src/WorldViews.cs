using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The abyss behind the maw's teeth: over the darkness outside the ring, a faint rim glow and
    // motes that circle the focus and sink toward the ring. Off with the void background setting.
    public class AbyssVoidView
    {
        private const int Motes = 24;
        // Above the darkness (50), under the teeth (54).
        private const int Order = 51;
        private const float Reach = 7f;
        private readonly SpriteObj m_Rim;
        private readonly SpriteObj[] m_Motes = new SpriteObj[Motes];
        private readonly float[] m_Angle = new float[Motes];
        private readonly float[] m_Depth = new float[Motes];

        public AbyssVoidView(SpritePool pool)
        {
            m_Rim = pool.Get(Shapes.Ring, Palette.Soul.WithAlpha(0f), Order);
            for (int i = 0; i < Motes; i++)
            {
                m_Motes[i] = pool.Get(Shapes.Glow, Palette.Soul.WithAlpha(0f), Order);
                m_Angle[i] = Random.Range(0f, 360f);
                m_Depth[i] = (i + 0.5f) / Motes;
            }
        }

        public void Draw(Vector2 center, float radius, float dt, bool bossPhase, float darkness, Vector2 focus)
        {
            bool on = GameSettings.VoidBackground && darkness > 0.01f;
            Color tint = bossPhase ? Palette.Wrath : Palette.Soul;
            m_Rim.go.SetActive(on);
            m_Rim.Position = center;
            m_Rim.SetScale((radius + 0.6f) * 2f);
            m_Rim.sr.color = tint.WithAlpha(0.18f * darkness);
            // The boss stirs the abyss faster.
            float stir = bossPhase ? 2f : 1f;
            for (int i = 0; i < Motes; i++)
            {
                SpriteObj mote = m_Motes[i];
                mote.go.SetActive(on);
                if (!on) { continue; }
                m_Depth[i] -= dt * 0.08f * stir;
                if (m_Depth[i] <= 0f)
                {
                    m_Depth[i] += 1f;
                    m_Angle[i] = Random.Range(0f, 360f);
                }
                float depth = m_Depth[i];
                // Nearer the ring, the faster they circle.
                m_Angle[i] += dt * stir * Mathf.Lerp(40f, 8f, depth);
                mote.Position = focus + Geo.Dir(m_Angle[i]) * (radius + 0.5f + depth * Reach);
                mote.SetScale(Mathf.Lerp(0.2f, 0.6f, depth));
                // Fades in far out and out again at the rim.
                mote.sr.color = tint.WithAlpha(darkness * 0.5f * Mathf.Sin(depth * Mathf.PI));
            }
        }
    }

    // Outlines of arena objects hidden in the dark: an object outside the ring whose silhouette
    // node the tree has opened is drawn as a solid silhouette over the darkness.
    public class SilhouetteView
    {
        // Above the darkness (50) and the abyss, under the teeth (54).
        private const int Order = 52;
        private readonly RunController m_Run;
        private readonly List<SpriteObj> m_Shown = new List<SpriteObj>();

        public SilhouetteView(RunController run)
        {
            m_Run = run;
        }

        public void Draw(List<ArenaObject> objects)
        {
            foreach (SpriteObj o in m_Shown) { m_Run.Pool.Release(o); }
            m_Shown.Clear();
            foreach (ArenaObject obj in objects)
            {
                if (!obj.alive || m_Run.Vortex.Inside(obj.pos, -obj.radius)) { continue; }
                TreeEffect? node = obj.SilhouetteNode;
                Sprite sprite = obj.SilhouetteSprite;
                if (node == null || sprite == null || Profile.Node(node.Value) == null) { continue; }
                SpriteObj s = m_Run.Pool.GetSolid(sprite, Palette.Silhouette, Order);
                if (obj.view != null)
                {
                    s.tr.position = obj.view.tr.position;
                    s.tr.rotation = obj.view.tr.rotation;
                    s.tr.localScale = obj.view.tr.localScale;
                }
                else
                {
                    s.Position = obj.pos;
                    s.SetScale(obj.radius * 2f);
                }
                m_Shown.Add(s);
            }
        }
    }

    // Bars drawn over hurt or shielded enemies in sight: health, a trail of the health just lost,
    // and the shield above it.
    public class EnemyOverlay
    {
        // Back, trail and fill on three orders above the bodies.
        private const int Order = 21;
        private const float Height = 0.07f;
        // Share of the full bar the trail catches up per second.
        private const float TrailSpeed = 0.6f;
        private static readonly Color k_Back = new Color(0f, 0f, 0f, 0.6f);
        private static readonly Color k_Trail = new Color(1f, 1f, 1f, 0.7f);
        private readonly RunController m_Run;
        private readonly List<SpriteObj> m_Shown = new List<SpriteObj>();
        // Trails by enemy serial (enemies are pooled); rebuilt each frame, so the dead drop out.
        private Dictionary<int, float> m_Trail = new Dictionary<int, float>();
        private Dictionary<int, float> m_Next = new Dictionary<int, float>();

        public EnemyOverlay(RunController run)
        {
            m_Run = run;
        }

        public void Draw(float dt)
        {
            Release();
            foreach (Enemy e in m_Run.Enemies.Active)
            {
                if (!e.alive) { continue; }
                float hp = Mathf.Clamp01(e.HpFraction);
                float trail;
                if (!m_Trail.TryGetValue(e.serial, out trail)) { trail = 1f; }
                trail = Mathf.Max(hp, Mathf.MoveTowards(trail, hp, TrailSpeed * dt));
                m_Next[e.serial] = trail;
                if ((trail >= 1f && e.shield <= 0f) || !m_Run.Enemies.Visible(e)) { continue; }
                float width = Mathf.Max(0.5f, e.ArtSize * 0.8f);
                Vector2 at = e.pos + Vector2.up * (e.ArtSize * 0.5f + 0.15f);
                Bar(at, width, 1f, k_Back, Order);
                Bar(at, width, trail, k_Trail, Order + 1);
                Bar(at, width, hp, e.cfg.boss || e.cfg.elite ? Palette.PaleGold : Palette.Danger, Order + 2);
                if (e.shield > 0f)
                {
                    Bar(at + Vector2.up * Height, width, Mathf.Clamp01(e.shield / Mathf.Max(e.shield, e.shieldMax)), Palette.Frost, Order + 2);
                }
            }
            Dictionary<int, float> last = m_Trail;
            m_Trail = m_Next;
            m_Next = last;
            m_Next.Clear();
        }

        public void Clear()
        {
            Release();
            m_Trail.Clear();
        }

        // A bar filled from the left to the given share of its width.
        private void Bar(Vector2 at, float width, float fill, Color color, int order)
        {
            if (fill <= 0f) { return; }
            SpriteObj o = m_Run.Pool.Get(Shapes.Square, color, order);
            o.Position = at - new Vector2(width * (1f - fill) * 0.5f, 0f);
            o.SetScale(width * fill, Height);
            m_Shown.Add(o);
        }

        private void Release()
        {
            foreach (SpriteObj o in m_Shown) { m_Run.Pool.Release(o); }
            m_Shown.Clear();
        }
    }
}
