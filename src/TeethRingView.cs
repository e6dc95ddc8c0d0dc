/*
 * Draws an animated ring of tooth sprites around a centre point, plus a black hole sprite and four
 * black panels that darken the area from the hole's edge outward. The constructor takes a fixed
 * set of sprites from the pool once. Draw then re-places those same sprites each frame and
 * deactivates the teeth it does not need. Draw also advances the shared spin angle by dt, so it is
 * meant to be called once per frame. Optional sectors recolour, lengthen and thicken the teeth
 * whose angle falls inside them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// 牙齿 + 中央暗化。牙齿间距几何恒定：
    /// 任何东西张开中央开口，背景都露出来。
    /// </summary>
    public class TeethRingView
    {
        /// <summary>
        /// Hard cap on teeth: Draw clamps the tooth count to it, and the constructor takes this
        /// many tooth and outline sprites up front.
        /// </summary>
        private const int MaxTeeth = 200;
        private readonly VortexConfig m_Cfg;
        private readonly SpriteObj[] m_Teeth = new SpriteObj[MaxTeeth];
        private readonly SpriteObj[] m_Outline = new SpriteObj[MaxTeeth];
        private readonly SpriteObj m_Hole;
        /// <summary>
        /// Shade panels in the order Draw places them: top, bottom, left, right.
        /// </summary>
        private readonly SpriteObj[] m_Shades = new SpriteObj[4];

        /// <summary>
        /// Rotation in degrees, built up over calls by SpinSpeed * dt and added to every tooth's
        /// angle.
        /// </summary>
        private float m_Spin;

        /// <summary>0 = 按周长 / toothSpacing 计算数量；>0 = 固定数量</summary>
        public int FixedCount;

        /// <summary>
        /// Below 0.01 the hole and the shade panels are deactivated; otherwise this sets their
        /// alpha.
        /// </summary>
        public float DarknessAlpha = 1f;
        /// <summary>
        /// Below 0.01 every tooth and outline is hidden.
        /// </summary>
        public float TeethAlpha = 1f;
        public float SpinSpeed = 6f;

        public TeethRingView(VortexConfig cfg, SpritePool pool)
        {
            m_Cfg = cfg;
            for (int i = 0; i < MaxTeeth; i++)
            {
                // 牙龈（Props.Gum）衬在牙齿后面；没有牙龈美术时退回反色轮廓。
                m_Outline[i] = Props.Gum != null
                    ? pool.Get(Props.Gum, Color.white, 54)
                    : pool.Get(Shapes.Tooth, Palette.BoneLight, 54);
                // Sort order 55 draws the tooth above its outline (54), and both above the hole
                // and shades (50).
                m_Teeth[i] = pool.Get(Props.Tooth, Palette.Bone, 55);
            }
            m_Hole = pool.Get(Shapes.Hole, Color.black, 50);
            for (int i = 0; i < 4; i++)
                m_Shades[i] = pool.Get(Shapes.Square, Color.black, 50);
        }

        /// <summary>
        /// 牙齿方案：把牙齿按 2π·radius 周长均分。
        /// 牙齿数 = 周长 / toothSpacing（限制在 10..MaxTeeth），
        /// 所以相邻牙齿间距基本不变；变的只是有多少颗牙在这一圈上。
        /// </summary>
        public void Draw(Vector2 c, float radius, float time, float dt,
                         IList<ToothSector> sectors)
        {
            m_Spin += SpinSpeed * dt;
            radius = Mathf.Max(0f, radius);
            // The 0.3 floor keeps the count from collapsing near zero. For example, with
            // toothSpacing 0.5, radius 1 gives 6.28 / 0.5 = 12.57, so 13 teeth. Radius 0 gives
            // 1.88 / 0.5 = 3.77, which rounds to 4 and is then clamped up to 10.
            float circumference = 2f * Mathf.PI * Mathf.Max(radius, 0.3f);
            int count = Mathf.Clamp(FixedCount > 0 ? FixedCount
                                : Mathf.RoundToInt(circumference / m_Cfg.toothSpacing),
                10, MaxTeeth);

            // 牙齿随张开度缩放（0.5–1）。
            float shrink = Mathf.Clamp01(radius / 1.2f) * 0.5f + 0.5f;

            // Walks all MaxTeeth, not just count, so teeth left over from a larger ring are
            // switched off.
            for (int i = 0; i < MaxTeeth; i++)
            {
                bool active = i < count && TeethAlpha > 0.01f;
                m_Teeth[i].go.SetActive(active);
                m_Outline[i].go.SetActive(active);
                if (!active) continue;

                // Angle in degrees. With count 10 and no spin, tooth 3 sits at 108°.
                float angle = 360f * i / count + m_Spin;
                Vector2 d = Geo.Dir(angle);

                // 锯齿边缘：每颗齿相位交错，时间流动 → 像水波
                float wobble = m_Cfg.wobbleAmplitude *
                               Mathf.Sin(angle * Mathf.Deg2Rad * m_Cfg.wobbleWaves
                                         - time * m_Cfg.wobbleSpeed);

                float length = m_Cfg.toothLength * shrink;
                float thick = m_Cfg.toothWidth * shrink;
                Color baseColor = Props.IsArt(m_Teeth[i].sr.sprite) ? Color.white : Palette.Bone;
                Color color = baseColor;

                if (sectors != null)
                {
                    foreach (var s in sectors)
                    {
                        // DeltaAngle wraps around 360, so a sector at 350° with halfWidth 20 still
                        // catches a tooth at 5°.
                        if (Mathf.Abs(Mathf.DeltaAngle(angle, s.angle)) > s.halfWidth)
                            continue;
                        // When sectors overlap, the last one sets the colour, while length and
                        // thickness add up over all of them. A telegraph sector pulses between the
                        // base colour and Danger via sin(time*30).
                        if (s.telegraph)
                            color = Color.Lerp(baseColor, Palette.Danger,
                                               0.5f + 0.5f * Mathf.Sin(time * 30f));
                        else
                            color = Palette.Danger;
                        // The extension scales with radius, so at radius 0 sectors only thicken
                        // the tooth.
                        length += s.extend * s.depth * radius;
                        thick *= 1f + s.extend * 0.6f;
                    }
                }

                Vector2 pos = c + d * (radius + wobble + 0.04f);
                float rot = Geo.Angle(-d) - 90f;   // 齿根朝圈心、齿尖朝外
                color.a = TeethAlpha;

                var t = m_Teeth[i];
                t.Position = pos; t.SetAngle(rot); t.SetScale(thick, length);
                t.sr.color = color;

                var o = m_Outline[i];
                // Takes the same gum-or-outline branch the constructor used to pick the outline
                // sprite.
                if (Props.Gum != null)
                {
                    // 牙龈相对牙齿再向外偏移 0.1。
                    o.Position = pos + d * 0.1f;
                    o.SetAngle(rot);
                    o.SetScale(thick * 2.3f, length * 0.8f);
                    o.sr.color = Palette.WithAlpha(Color.white, TeethAlpha);
                }
                else
                {
                    o.Position = pos + d * 0.03f;
                    o.SetAngle(rot);
                    o.SetScale(thick * 1.3f, length + 0.08f);
                    o.sr.color = Palette.WithAlpha(Palette.BoneLight, TeethAlpha);
                }
            }

            // 中央暗化：孔比有效半径略大并随张开度同步
            float holeRadius = (radius + 0.04f) / 1.0102564f;
            // For example, radius 1 gives holeRadius ≈ 1.029, holeScale ≈ 2.64 and holeEdge ≈
            // 1.32.
            float holeScale = holeRadius / 0.39f;
            float holeEdge = holeScale * 0.5f;
            var dark = Palette.WithAlpha(Color.black, DarknessAlpha);
            bool darkOn = DarknessAlpha > 0.01f;

            m_Hole.go.SetActive(darkOn);
            m_Hole.Position = c;
            m_Hole.SetScale(holeScale);
            m_Hole.sr.color = dark;

            // Each shade panel is 200 deep and starts at the hole's edge, so it sits holeEdge+100
            // from centre. Top and bottom span 2·(holeEdge+200) to cover the corners; left and
            // right span only 2·holeEdge, filling the gap between them.
            Place(m_Shades[0], c + new Vector2(0f,  holeEdge + 100), new Vector2(2f * (holeEdge + 200), 200), dark, darkOn);
            Place(m_Shades[1], c - new Vector2(0f,  holeEdge + 100), new Vector2(2f * (holeEdge + 200), 200), dark, darkOn);
            Place(m_Shades[2], c - new Vector2(holeEdge + 100, 0f), new Vector2(200, 2f * holeEdge), dark, darkOn);
            Place(m_Shades[3], c + new Vector2(holeEdge + 100, 0f), new Vector2(200, 2f * holeEdge), dark, darkOn);
        }

        /// <summary>
        /// Updates the transform and colour even while the panel is off, so it is already correct
        /// when it turns back on.
        /// </summary>
        private static void Place(SpriteObj o, Vector2 pos, Vector2 size, Color color, bool on)
        {
            o.go.SetActive(on);
            o.Position = pos;
            o.SetScale(size.x, size.y);
            o.sr.color = color;
        }
    }
}
