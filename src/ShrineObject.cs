/*
 * Puts a shrine in the arena as three pooled visuals, the altar sprite, a ring for the capture
 * zone and a progress arc, and keeps capture state in public fields that this class never changes.
 * Tick only recolors the ring from that state, touching does nothing and it cannot be picked up;
 * Despawn returns all three visuals.
 */
using UnityEngine;

namespace Teeth
{
    // A shrine in the arena: its altar, its capture zone and the capture progress arc.
    public class ShrineObject : ArenaObject
    {
        public float progress;
        public bool captured;
        public float blockedUntil;
        public float helpedUntil;

        private readonly SpriteObj m_Zone;
        private readonly ArcProgress m_Arc;

        /// <summary>
        /// The until fields are times on the enemies' clock; a value not past Now means not blocked
        /// or helped.
        /// </summary>
        public bool Blocked(RunController run) => blockedUntil > run.Enemies.Now;
        public bool Helped(RunController run) => helpedUntil > run.Enemies.Now;

        public override TreeEffect? SilhouetteNode => TreeEffect.ShrineSilhouette;
        public override Sprite SilhouetteSprite => Props.Shrine;

        public override bool CanPickUp => false;

        public ShrineObject(RunController run, Vector2 p, float captureRadius)
        {
            pos = p;
            radius = 0.4f;
            view = run.Pool.Get(Props.Shrine, Props.Tint(Props.Shrine, Palette.Shrine), 1);
            view.Position = p + Vector2.up * 0.3f * Props.Scale(Props.Shrine, 1.6f);
            view.SetScale(1.1f * Props.Scale(Props.Shrine, 1.45f));
            m_Zone = run.Pool.Get(Shapes.RingThin, Palette.WithAlpha(Palette.Shrine, 0.5f), 0);
            m_Zone.Position = p;
            // Scaled to twice the capture radius, the zone's diameter.
            m_Zone.SetScale(captureRadius * 2f);
            m_Arc = new ArcProgress(run.Pool, p, captureRadius, Palette.PaleGold);
        }

        public void ShowProgress(float f) => m_Arc.Set(f);

        public override void Tick(RunController run, float dt)
        {
            // The zone pulses so the player sees where it lives (and that it's blocked, when it is).
            float pulse = 0.5f + 0.2f * Mathf.Sin(Time.time * 3f);
            // pulse swings 0.3 to 0.7: blocked gives alpha about 0.27 to 0.39 in the danger color,
            // captured a steady 0.15, otherwise the pulse itself.
            m_Zone.sr.color = Blocked(run)
                ? Palette.WithAlpha(Palette.Danger, 0.18f + pulse * 0.3f)
                : Palette.WithAlpha(Palette.Shrine, captured ? 0.15f : pulse);
        }

        public override void OnTouch(RunController run)
        {
        }

        public override void Despawn(RunController run)
        {
            run.Pool.Release(m_Zone);
            m_Arc.Release();
            base.Despawn(run);
        }
    }
}
