using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Teeth
{
    /// The attachment wires. An unbridged attachment is a gold wire with beads;
    /// a bridged attachment becomes a dashed soul-cyan line. Points arrive
    /// already in overlay-local pixels.
    public class LinkOverlay : VisualElement
    {
        const float Dash = 7f, Gap = 5f;   // the design's 'broken' dash at scale 1
        readonly List<LinkLine> m_Lines = new List<LinkLine>();
        /// HUD ambient scale, so the wires stay the same visual size as the chips.
        public float Scale = 1f;

        public LinkOverlay()
        {
            // The overlay never takes pointer events, so clicks reach the HUD beneath the wires.
            pickingMode = PickingMode.Ignore;
            AddToClassList("link-overlay");
            generateVisualContent += Draw;
        }

        public void SetLines(IEnumerable<LinkLine> lines)
        {
            m_Lines.Clear();
            m_Lines.AddRange(lines);
            MarkDirtyRepaint();
        }

        void Draw(MeshGenerationContext ctx)
        {
            var p = ctx.painter2D;
            p.lineCap = LineCap.Round;
            foreach (var l in m_Lines) if (!l.bridged) DrawLine(p, l, Scale);
            // Bridged wires are drawn in a second pass so their dashed cyan lines always sit on
            // top of the unbridged gold ones where they cross.
            foreach (var l in m_Lines) if (l.bridged) DrawLine(p, l, Scale);
        }

        static readonly Color k_Ink = new Color(0.055f, 0.043f, 0.070f, 0.95f);

        /// The Attachments design: gold wire with hazard-striped beads along it
        /// (soul-cyan and dashed without beads when bridged) and a gold chevron
        /// at the banner end.
        static void DrawLine(Painter2D p, LinkLine line, float s)
        {
            var pts = line.points;
            var gold = line.inactive ? Palette.Danger : line.bridged ? Palette.Soul : Palette.PaleGold;
            var hi = Color.Lerp(gold, Color.white, 0.55f);
            bool bridged = line.bridged;
            // Pull the ends in so the wire stops short of the anchor and the chevron.
            var trimmed = Trim(pts, Dash * s, 9f * s);

            // gold glow → ink keyline → gold wire → pale core
            Stroke(p, trimmed, Palette.WithAlpha(gold, 0.16f), 13f * s, false, s);
            Stroke(p, trimmed, k_Ink, 7f * s, bridged, s);
            Stroke(p, trimmed, gold, 3.6f * s, bridged, s);
            Stroke(p, trimmed, Palette.WithAlpha(hi, 0.9f), 1.2f * s, bridged, s);

            // hazard beads along the wire
            if (!bridged) Beads(p, trimmed, gold, s);

            // gold chevron arrowhead at the banner end
            var end = pts[pts.Length - 1];
            var dir = (end - pts[pts.Length - 2]).normalized;
            var n = new Vector2(-dir.y, dir.x);
            // The chevron tip sits 2 px back from the end and its base 15 px back, 15 px wide. The
            // inner point at base + 3 px gives the notched arrow shape. All values are scaled by
            // s.
            var baseAt = end - dir * 15f * s;
            p.fillColor = gold;
            p.strokeColor = k_Ink;
            p.lineWidth = 2.2f * s;
            p.lineJoin = LineJoin.Round;
            p.BeginPath();
            p.MoveTo(end - dir * 2f * s);
            p.LineTo(baseAt + n * 7.5f * s);
            p.LineTo(baseAt + dir * 3f * s);
            p.LineTo(baseAt - n * 7.5f * s);
            p.ClosePath();
            p.Fill();
            p.Stroke();

            // gold lantern anchor with the wire through it
            var a = pts[0];
            p.fillColor = gold;
            p.BeginPath();
            p.Arc(a, 6.5f * s, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
            p.Fill();
            p.Stroke();
            p.fillColor = k_Ink;
            p.BeginPath();
            p.Arc(a, 2.6f * s, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
            p.Fill();
            p.fillColor = Palette.WithAlpha(hi, 0.9f);
            p.BeginPath();
            p.Arc(a + new Vector2(-2.4f, -2.4f) * s, 1.4f * s, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
            p.Fill();
        }

        /// Diamond rhombus beads spaced along a polyline, outlined in ink.
        static void Beads(Painter2D p, Vector2[] pts, Color color, float s)
        {
            const float spacing = 16f, size = 3.4f;
            p.fillColor = color;
            p.strokeColor = k_Ink;
            p.lineWidth = 1.6f * s;
            float step = spacing * s, half = size * s;
            // The first bead sits half a spacing in from the start. The leftover distance carries
            // across segment joins, so beads stay evenly spaced around bends. At scale 1 they fall
            // at 8, 24, 40… px along the whole path.
            float acc = step * 0.5f;
            for (int i = 1; i < pts.Length; i++)
            {
                var a = pts[i - 1];
                var seg = pts[i] - a;
                float segLen = seg.magnitude;
                // Zero-length segments are skipped so the division below never produces NaN
                // directions.
                if (segLen < 0.001f) continue;
                var unit = seg / segLen;
                var perp = new Vector2(-unit.y, unit.x);
                while (acc < segLen)
                {
                    var c = a + unit * acc;
                    p.BeginPath();
                    // Beads are 1.4 times longer along the wire than across it. At scale 1 that is
                    // 4.76 px by 3.4 px as half-extents.
                    p.MoveTo(c + unit * half * 1.4f);
                    p.LineTo(c + perp * half);
                    p.LineTo(c - unit * half * 1.4f);
                    p.LineTo(c - perp * half);
                    p.ClosePath();
                    p.Fill();
                    p.Stroke();
                    acc += step;
                }
                // Carry the unused distance into the next segment instead of restarting the
                // spacing.
                acc -= segLen;
            }
        }

        /// Pulls the endpoints in along their own segments so the wire meets just
        /// shy of the anchor and the banner tip instead of running under them.
        static Vector2[] Trim(Vector2[] pts, float start, float end)
        {
            // Works on a copy, so the caller's points are left unchanged. Needs at least two
            // points, as does the arrowhead code in DrawLine.
            var o = (Vector2[])pts.Clone();
            var d0 = o[1] - o[0];
            // An end is only pulled in when its segment is longer than twice the trim. This keeps
            // a short segment from collapsing or flipping past its neighbour. At scale 1 the start
            // trim is 7 px, so the first segment must exceed 14 px.
            if (d0.magnitude > start * 2) o[0] += d0.normalized * start;
            int n = o.Length - 1;
            var d1 = o[n] - o[n - 1];
            if (d1.magnitude > end * 2) o[n] -= d1.normalized * end;
            return o;
        }

        /// Polyline stroke, optionally dashed with a phase that runs continuously
        /// across the whole path.
        static void Stroke(Painter2D p, Vector2[] pts, Color color, float width, bool dashed, float s)
        {
            p.strokeColor = color;
            p.lineWidth = width;
            p.BeginPath();
            if (!dashed)
            {
                p.MoveTo(pts[0]);
                for (int i = 1; i < pts.Length; i++) p.LineTo(pts[i]);
                p.Stroke();
                return;
            }
            // Dash and gap are floored at 0.5 px so that dash + gap can never reach zero at tiny
            // scales.
            float phase = 0f, dash = Mathf.Max(0.5f, Dash * s), gap = Mathf.Max(0.5f, Gap * s);
            for (int i = 1; i < pts.Length; i++)
            {
                var a = pts[i - 1];
                var seg = pts[i] - a;
                float len = seg.magnitude;
                if (len < 0.001f) continue;
                var unit = seg / len;
                float t = 0f;
                // cap the iterations to the number of dashes that could possibly
                // fit, so a degenerate pattern can never spin forever
                int guard = Mathf.CeilToInt(len / (dash + gap)) * 4 + 8;
                while (t < len && guard-- > 0)
                {
                    bool drawing = phase < dash;
                    float run = drawing ? dash - phase : dash + gap - phase;
                    // When a run is effectively zero, snap the phase forward to the next state so
                    // the loop keeps advancing instead of stalling.
                    if (run < 0.001f) { phase = drawing ? dash : 0f; continue; }
                    float u = Mathf.Min(len, t + run);
                    if (drawing) { p.MoveTo(a + unit * t); p.LineTo(a + unit * u); }
                    // The phase is not reset per segment, so the dash pattern runs on through
                    // corners.
                    phase += u - t;
                    // Wrap the phase at the end of each dash+gap period. The small tolerance
                    // absorbs float drift.
                    if (phase >= dash + gap - 0.0001f) phase = 0f;
                    t = u;
                }
            }
            p.Stroke();
        }
    }
}
