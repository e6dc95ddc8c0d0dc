using System;

namespace Teeth
{
    // What an enemy does; one shared instance per [Id], found by Registry<EnemyBehaviour>.
    public abstract class EnemyBehaviour
    {
        public virtual void OnSpawn(RunController run, Enemy e) => throw new NotImplementedException();
        public virtual void Tick(RunController run, Enemy e, float dt) => throw new NotImplementedException();
        public virtual bool ContactDamage(Enemy e) => throw new NotImplementedException();
        public virtual bool Blocks(Enemy e, DamageInfo info) => throw new NotImplementedException();
        public virtual void UpdateView(RunController run, Enemy e) => throw new NotImplementedException();
        public virtual void OnDeath(RunController run, Enemy e) => throw new NotImplementedException();
    }
}
