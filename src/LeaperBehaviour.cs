using UnityEngine;

namespace Teeth
{
    // A leaper: crouches, jumps onto a spot and hurts the hero where it lands.
    [Id("leaper")]
    public class LeaperBehaviour : ChaserBehaviour
    {
        private const float WaveWidth = 0.5f;

        // Chases; every attackInterval it crouches for telegraph, then leaps for leapTime onto the hero's spot.
        public override void Tick(RunController run, Enemy e, float dt)
        {
            EnemyConfig cfg = e.cfg;
            e.t0 += dt;
            switch (e.state)
            {
                case 0:
                    base.Tick(run, e, dt);
                    if (e.t0 >= cfg.attackInterval) { e.state = 1; e.t0 = 0f; }
                    break;
                case 1:
                    e.vel = Vector2.zero;
                    e.tint = Mathf.Clamp01(e.t0 / cfg.telegraph) * 0.8f;
                    if (e.t0 < cfg.telegraph) { break; }
                    e.state = 2; e.t0 = 0f; e.v0 = e.pos;
                    e.v1 = LandingPoint(run, run.Player.pos, e.radius);
                    run.Fx.TelegraphCircle(e.v1, cfg.leapRadius, cfg.leapTime);
                    Sfx.Play("dash", 0.5f, 0.7f, 0.02f);
                    break;
                default:
                    e.vel = Vector2.zero;
                    e.pos = Vector2.Lerp(e.v0, e.v1, e.t0 / Mathf.Max(0.01f, cfg.leapTime));
                    if (e.t0 < cfg.leapTime) { break; }
                    Land(run, e, e.v1, cfg.leapRadius, 0f, 0f, cfg.id);
                    e.state = 0; e.t0 = 0f; e.tint = 0f;
                    break;
            }
        }

        // In the air it passes over the hero.
        public override bool ContactDamage(Enemy e) => e.state != 2;

        // The landing wave: a ring spreading from the landing, hurting the hero where its front passes.
        private class Wave : ArenaObject
        {
            private readonly float m_Max, m_Speed;
            private readonly string m_Source;

            public Wave(RunController run, Vector2 at, float from, float to, float speed, string source)
            {
                pos = at; radius = from; m_Max = to; m_Speed = speed; m_Source = source;
                view = run.Pool.Get(Shapes.Ring, Palette.Danger, 16);
                view.Position = at;
                view.SetScale(from * 2f);
            }

            public override bool CanPickUp => false;
            public override void OnTouch(RunController run) { }

            public override void Tick(RunController run, float dt)
            {
                radius = Mathf.Min(m_Max, radius + m_Speed * dt);
                view.SetScale(radius * 2f);
                view.sr.color = Palette.WithAlpha(Palette.Danger, 1f - 0.7f * radius / m_Max);
                // Hurt refuses a dashing hero, so only a dash gets through the front.
                float d = (run.Player.pos - pos).magnitude;
                if (Mathf.Abs(d - radius) < WaveWidth + run.Player.Radius) { run.Player.Hurt(m_Source); }
                if (radius >= m_Max) { Despawn(run); }
            }
        }

        // A free spot near the target, with room for the leaper inside the ring and the arena.
        public static Vector2 LandingPoint(RunController run, Vector2 target, float radius)
        {
            Vector2 spot = target;
            for (int i = 0; i < 8; i++)
            {
                spot = target + Random.insideUnitCircle * 1.5f;
                if (!run.Arena.Blocked(spot, radius)) { break; }
            }
            return run.Arena.ClampInside(run.Vortex.PullInside(spot, radius + 0.3f), radius);
        }

        // The landing hurts the hero within radius and sends a wave out to waveRadius (the
        // config's when none is given) that only a dash gets through.
        public static void Land(RunController run, Enemy e, Vector2 at, float radius, float waveRadius, float waveSpeed, string source)
        {
            e.pos = at;
            run.Fx.Flash(at, radius, Palette.WithAlpha(Palette.Danger, 0.5f), 0.25f, 16);
            run.Fx.Burst(at, Palette.Bone, 14, 6f, 0.16f, 0.5f, 16);
            Sfx.Play("explode", 0.6f, 0.8f, 0.03f);
            run.Shake(0.45f);
            float reach = radius + run.Player.Radius;
            if ((run.Player.pos - at).sqrMagnitude < reach * reach) { run.Player.Hurt(source); }
            run.Weapons.HurtMinions(at, radius);

            if (waveRadius <= 0f) { waveRadius = e.cfg.waveRadius; waveSpeed = e.cfg.waveSpeed; }
            if (waveRadius > radius && waveSpeed > 0f) { run.AddObject(new Wave(run, at, radius, waveRadius, waveSpeed, source)); }
        }
    }
}
