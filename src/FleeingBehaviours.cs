using UnityEngine;

namespace Teeth
{
    // Runs from the hero inside the ring; after fleeTime it burrows away without a reward.
    public abstract class FleeingBehaviour : EnemyBehaviour
    {
        private const float EdgeMargin = 1f;

        public override bool ContactDamage(Enemy e) => false;

        public override void Tick(RunController run, Enemy e, float dt)
        {
            e.t0 += dt;
            if (e.cfg.fleeTime > 0f && e.t0 >= e.cfg.fleeTime)
            {
                run.Fx.Burst(e.pos, Palette.Remains, 10, 3f, 0.15f, 0.5f, -4);
                Sfx.Play("dash", 0.4f, 0.6f, 0.02f);
                run.Enemies.Despawn(e);
                return;
            }
            Vector2 away = e.pos - run.Player.pos;
            away = away.sqrMagnitude > 0.0001f ? away.normalized : Random.insideUnitCircle.normalized;
            // Near the edge it slides along the ring instead of into the teeth, and outside it
            // comes back in.
            VortexSystem v = run.Vortex;
            Vector2 fromC = e.pos - v.C;
            float edge = Mathf.Max(0f, v.Radius - e.radius - EdgeMargin);
            if (fromC.sqrMagnitude > 0.0001f && fromC.magnitude > edge * 0.7f)
            {
                Vector2 n = fromC.normalized;
                float outward = Vector2.Dot(away, n);
                if (outward > 0f) { away -= n * outward; }
                if (away.sqrMagnitude < 0.01f) { away = new Vector2(-n.y, n.x); }
                if (fromC.magnitude > edge) { away -= n; }
                away = away.normalized;
            }
            e.facing = away;
            e.vel = away * e.cfg.speed;
        }
    }

    // Killed, it drops a chest within its chestDropRadius.
    [Id("chest_runner")]
    public class ChestRunnerBehaviour : FleeingBehaviour
    {
        public override void OnDeath(RunController run, Enemy e)
        {
            run.DropChest(e.pos, e.cfg.chestDropRadius);
        }
    }

    // Killed, it leaves a circle of power for buffZoneTime.
    [Id("pixie")]
    public class PixieBehaviour : FleeingBehaviour
    {
        public override void OnDeath(RunController run, Enemy e)
        {
            run.AddObject(new PixieZone(run, e.pos, e.cfg));
            run.Fx.Ring(e.pos, 0.3f, e.cfg.auraRadius, Palette.Soul, 0.4f, 16);
            Sfx.Play("upgrade", 0.5f, 1.4f, 0.02f);
        }
    }

    // While the hero stands in it, weapons hit buffZoneDamage harder and buffZoneHaste more often.
    public class PixieZone : ArenaObject
    {
        // The damage factor weapon hits read; 1 outside every zone.
        public static float Damage = 1f;

        private readonly EnemyConfig m_Cfg;
        private float m_Life;

        public PixieZone(RunController run, Vector2 at, EnemyConfig cfg)
        {
            pos = at;
            radius = cfg.auraRadius;
            m_Cfg = cfg;
            m_Life = cfg.buffZoneTime;
            view = run.Pool.Get(Shapes.RingThin, Palette.WithAlpha(Palette.Soul, 0.7f), 0);
            view.Position = at;
            view.SetScale(radius * 2f);
        }

        public override bool CanPickUp => false;
        public override void OnTouch(RunController run) { }

        public override void Tick(RunController run, float dt)
        {
            m_Life -= dt;
            bool inside = m_Life > 0f && (run.Player.pos - pos).sqrMagnitude < radius * radius;
            Damage = inside ? 1f + m_Cfg.buffZoneDamage : 1f;
            WeaponInstance.ZoneHaste = inside ? 1f + m_Cfg.buffZoneHaste : 1f;
            if (m_Life <= 0f) { Despawn(run); return; }
            // It fades over its last second.
            view.sr.color = Palette.WithAlpha(Palette.Soul, (inside ? 0.9f : 0.5f) * Mathf.Clamp01(m_Life));
        }
    }
}
