using UnityEngine;

namespace Teeth
{
    // A heart dropped by an enemy, gone after its lifetime.
    public class HeartPickup : ArenaObject
    {
        // Hearts picked up can pass the starting count, but never this.
        public const int MaxHearts = 6;
        private const float BlinkTime = 2f;

        private float m_Life;
        private float m_Age;

        public HeartPickup(RunController run, Vector2 at, float lifetime)
        {
            pos = at;
            radius = 0.35f;
            m_Life = lifetime;
            view = run.Pool.Get(Props.Heart, Props.Tint(Props.Heart, Palette.Danger), 3);
            view.Position = at;
            view.SetScale(Size);
        }

        private float Size => 0.6f * Props.Scale(Props.Heart, 1f);

        public override void Tick(RunController run, float dt)
        {
            m_Age += dt;
            m_Life -= dt;
            if (m_Life <= 0f)
            {
                Despawn(run);
                return;
            }
            view.Position = pos + Vector2.up * (0.08f * Mathf.Sin(m_Age * 5f));
            view.SetScale(Size * (1f + 0.1f * Mathf.Sin(m_Age * 8f)));
            // It blinks faster and fades as its last seconds run out.
            float fade = Mathf.Clamp01(m_Life / BlinkTime);
            bool off = m_Life < BlinkTime && Mathf.FloorToInt(m_Age * Mathf.Lerp(16f, 6f, fade)) % 2 == 0;
            view.sr.color = Palette.WithAlpha(Props.Tint(Props.Heart, Palette.Danger), off ? 0.25f * fade : 1f);
        }

        public override void OnTouch(RunController run)
        {
            // At the cap it stays on the ground until it fades.
            if (run.Player.hearts >= MaxHearts) { return; }
            run.Player.hearts++;
            run.Fx.Flash(pos, 0.9f, Palette.WithAlpha(Palette.Danger, 0.5f), 0.25f, 16);
            run.Fx.Ring(pos, 0.2f, 1.2f, Palette.Danger, 0.35f, 16);
            Sfx.Play("heart", 0.7f, 1f, 0.03f);
            Despawn(run);
        }
    }
}
