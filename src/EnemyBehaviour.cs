using UnityEngine;

namespace Teeth
{
    // What an enemy does; one shared instance per [Id], found by Registry<EnemyBehaviour>.
    // Per-enemy state lives on the Enemy (state, t0..t3, v0, v1, data), never here.
    public abstract class EnemyBehaviour
    {
        public virtual void OnSpawn(RunController run, Enemy e) { }

        // Stands still unless a behaviour moves it.
        public virtual void Tick(RunController run, Enemy e, float dt) { e.vel = Vector2.zero; }

        public virtual bool ContactDamage(Enemy e) { return true; }

        // Whether a shell, ward or dodge eats the blow; nothing blocks by default.
        public virtual bool Blocks(Enemy e, DamageInfo info) { return false; }

        // Skins that turn to their facing are pointed here; the others are mirrored by the manager.
        public virtual void UpdateView(RunController run, Enemy e)
        {
            if (e.look != null && e.look.rotate) { e.body.Point(e.facing); }
        }

        public virtual void OnDeath(RunController run, Enemy e) { }
    }

    // Walks straight at the hero at its config's speed.
    [Id("chaser")]
    public class ChaserBehaviour : EnemyBehaviour
    {
        public override void Tick(RunController run, Enemy e, float dt)
        {
            Vector2 to = run.Player.pos - e.pos;
            if (to.sqrMagnitude > 0.0001f) { e.facing = to.normalized; }
            e.vel = e.facing * e.cfg.speed;
        }
    }
}
