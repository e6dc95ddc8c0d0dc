using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Keeps about preferredDistance from the hero; within attackRange it attacks every attackInterval.
    [Id("spitter")]
    public class SpitterBehaviour : EnemyBehaviour
    {
        private const float Slack = 0.5f;
        private const float SpreadDegrees = 30f;

        public override void Tick(RunController run, Enemy e, float dt)
        {
            Vector2 to = run.Player.pos - e.pos;
            float d = to.magnitude;
            if (d > 0.0001f) { e.facing = to / d; }
            float gap = d - e.cfg.preferredDistance;
            // Outside the ring, where its shots can't fly, it comes in.
            bool inside = run.Vortex.Inside(e.pos, e.radius);
            e.vel = gap > Slack || !inside ? e.facing * e.cfg.speed : gap < -Slack ? -e.facing * e.cfg.speed : Vector2.zero;
            e.t0 += dt;
            if (inside && d <= e.cfg.attackRange && e.t0 >= e.cfg.attackInterval)
            {
                e.t0 = 0f;
                Attack(run, e);
            }
        }

        protected virtual void Attack(RunController run, Enemy e)
        {
            BossBehaviour.Fan(run, e.pos, e.facing, e.cfg.projectileCount, SpreadDegrees, e.cfg.projectileSpeed);
        }
    }

    // Keeps its distance like the spitter and throws the jaw's flask at the hero's spot.
    [Id("flasker")]
    public class FlaskerBehaviour : SpitterBehaviour
    {
        public override void OnSpawn(RunController run, Enemy e) { e.data = new TeethBossBehaviour.State(); }

        public override void Tick(RunController run, Enemy e, float dt)
        {
            base.Tick(run, e, dt);
            TeethBossBehaviour.UpdateFlasks(run, e, dt);
            TeethBossBehaviour.UpdatePuddles(run, e, dt);
        }

        protected override void Attack(RunController run, Enemy e) { TeethBossBehaviour.ThrowFlask(run, e); }

        // Its flasks and puddles go with it, as the jaw's do.
        public override void OnDeath(RunController run, Enemy e) { Registry<EnemyBehaviour>.Get("boss_teeth").OnDeath(run, e); }
    }

    // Follows the hero at its distance; the enemies in its banner are rallied.
    [Id("bannerman")]
    public class BannermanBehaviour : SpitterBehaviour
    {
        private const float RallyTime = 0.3f;

        public override void Tick(RunController run, Enemy e, float dt)
        {
            base.Tick(run, e, dt);
            foreach (Enemy other in run.Enemies.Query(e.pos, e.cfg.auraRadius))
            {
                if (other != e) { other.rally = Mathf.Max(other.rally, RallyTime); }
            }
        }

        protected override void Attack(RunController run, Enemy e) { }
    }

    // Runs at the hero; in reach it stops, flashes for explodeDelay and bursts.
    [Id("exploder")]
    public class ExploderBehaviour : ChaserBehaviour
    {
        public override void Tick(RunController run, Enemy e, float dt)
        {
            float r = e.cfg.explodeRadius;
            if (e.state == 0)
            {
                base.Tick(run, e, dt);
                if ((run.Player.pos - e.pos).sqrMagnitude > r * r) { return; }
                e.state = 1;
                run.Fx.TelegraphCircle(e.pos, r, e.cfg.explodeDelay);
                Sfx.Play("telegraph", 0.5f, 1.5f, 0.02f);
            }
            e.vel = Vector2.zero;
            e.t0 += dt;
            e.tint = 0.5f + 0.5f * Mathf.Sin(e.t0 * 40f);
            if (e.t0 < e.cfg.explodeDelay) { return; }

            run.Fx.Flash(e.pos, r, Palette.WithAlpha(Palette.Burn, 0.5f), 0.25f, 16);
            run.Fx.Ring(e.pos, 0.3f, r, Palette.Burn, 0.3f, 16);
            Sfx.Play("explode", 0.6f, 1.2f, 0.05f);
            run.Shake(0.3f);
            float reach = r + run.Player.Radius;
            if ((run.Player.pos - e.pos).sqrMagnitude < reach * reach) { run.Player.Hurt(e.cfg.id); }
            foreach (Enemy other in new List<Enemy>(run.Enemies.Query(e.pos, r)))
            {
                if (other != e) { run.Enemies.Damage(other, new DamageInfo { amount = e.cfg.explodeEnemyDamage, source = -1, from = e.pos }); }
            }
            run.Enemies.Kill(e, new DamageInfo { source = -1, from = e.pos });
        }
    }

    // Walks to the uncaptured shrine and prays there, so the hero cannot capture it; with none it chases.
    [Id("worshipper")]
    public class WorshipperBehaviour : ChaserBehaviour
    {
        // It prays a little ahead of the clock, so the block lapses soon after it stops.
        private const float Ahead = 0.2f;

        public override void Tick(RunController run, Enemy e, float dt)
        {
            ShrineObject shrine = run.Shrines?.Current;
            if (shrine == null || !shrine.alive || shrine.captured) { e.state = 0; base.Tick(run, e, dt); return; }
            Vector2 to = shrine.pos - e.pos;
            e.state = to.magnitude > run.Shrines.Config.captureRadius * 0.7f ? 0 : 1;
            if (to.sqrMagnitude > 0.0001f) { e.facing = to.normalized; }
            e.vel = e.state == 0 ? e.facing * e.cfg.speed : Vector2.zero;
            if (e.state == 1) { shrine.blockedUntil = run.Enemies.Now + Ahead; }
        }
    }

    // Chases; its shield takes front hits until armorHits of them break it.
    [Id("shieldbearer")]
    public class ShieldbearerBehaviour : ChaserBehaviour
    {
        public override bool Blocks(Enemy e, DamageInfo info)
        {
            Vector2 from = info.from - e.pos;
            if (e.armorBroken || from.sqrMagnitude < 0.0001f || Vector2.Angle(e.facing, from) > e.cfg.frontArmorHalfAngle) { return false; }
            e.armorBroken = ++e.armorHitsTaken >= e.cfg.armorHits;
            return true;
        }
    }

    // Chases, swaying waveAmplitude to each side of its path, waveFrequency radians a second.
    [Id("flyer")]
    public class FlyerBehaviour : ChaserBehaviour
    {
        public override void Tick(RunController run, Enemy e, float dt)
        {
            base.Tick(run, e, dt);
            e.t0 += dt;
            float w = e.cfg.waveFrequency;
            e.vel += new Vector2(-e.facing.y, e.facing.x) * (e.cfg.waveAmplitude * w * Mathf.Cos(e.t0 * w + e.phase));
        }
    }

    // Chases; every teleportInterval it vanishes and reappears teleportDistance closer to the hero.
    [Id("shadow")]
    public class ShadowBehaviour : ChaserBehaviour
    {
        public override void Tick(RunController run, Enemy e, float dt)
        {
            base.Tick(run, e, dt);
            e.t0 += dt;
            if (e.t0 < e.cfg.teleportInterval) { return; }
            e.t0 = 0f;
            Vector2 to = run.Player.pos - e.pos;
            float step = Mathf.Min(e.cfg.teleportDistance, to.magnitude - e.radius - run.Player.Radius);
            if (step <= 0f) { return; }
            Vector2 at = run.Vortex.PullInside(e.pos + to.normalized * step, e.radius);
            run.Arena.Resolve(ref at, e.radius);
            run.Fx.Burst(e.pos, e.cfg.color, 8, 3f, 0.15f, 0.4f, 10);
            e.pos = at;
            run.Fx.Burst(at, e.cfg.color, 8, 3f, 0.15f, 0.4f, 10);
            Sfx.Play("dash", 0.4f, 1.4f, 0.05f);
        }
    }

    // Chases; every attackInterval within attackRange it stops for telegraph, then dashes dashDistance.
    [Id("brute")]
    public class BruteBehaviour : ChaserBehaviour
    {
        public override void Tick(RunController run, Enemy e, float dt)
        {
            EnemyConfig cfg = e.cfg;
            e.t0 += dt;
            switch (e.state)
            {
                case 0:
                    base.Tick(run, e, dt);
                    if (e.t0 < cfg.attackInterval || (run.Player.pos - e.pos).magnitude > cfg.attackRange) { return; }
                    e.state = 1; e.t0 = 0f; e.v0 = e.facing;
                    run.Fx.TelegraphLine(e.pos, e.pos + e.v0 * cfg.dashDistance, e.radius * 2f, cfg.telegraph);
                    Sfx.Play("telegraph", 0.6f, 0.8f, 0.02f);
                    break;
                case 1:
                    e.vel = Vector2.zero;
                    if (e.t0 >= cfg.telegraph) { e.state = 2; e.t0 = 0f; }
                    break;
                default:
                    e.vel = e.v0 * cfg.dashSpeed;
                    if (e.t0 * cfg.dashSpeed >= cfg.dashDistance) { e.state = 0; e.t0 = 0f; }
                    break;
            }
        }
    }

    // Chases; killed, it splits into splitCount of splitInto around its body.
    [Id("splitter")]
    public class SplitterBehaviour : ChaserBehaviour
    {
        public override void OnDeath(RunController run, Enemy e)
        {
            EnemyConfig into = e.cfg.splitInto;
            if (into == null) { return; }
            float start = Random.Range(0f, 360f);
            for (int i = 0; i < e.cfg.splitCount; i++)
            {
                run.Enemies.Spawn(into, e.pos + Geo.Dir(start + 360f * i / e.cfg.splitCount) * e.radius, run.CurrentHpMultiplier);
            }
        }
    }
}
