using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // A weapon's own behaviour: its attack rhythm, and how it answers the effects it carries.
    public abstract class WeaponBehaviour
    {
        public abstract void Tick(RunController run, WeaponInstance w, float dt);
        public virtual void Init(RunController run, WeaponInstance w) { }
        public virtual void Mirror(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) { }
        public virtual void Burn(RunController run, WeaponInstance w) { }       // this wedge just wore out
        public virtual void AttackNow(RunController run, WeaponInstance w)      // attack right away, this frame
        {
            // Zeroing the timer makes Tick fire now; dt 0 keeps it from counting down.
            float wasTimer = w.timer; w.timer = 0f;
            Tick(run, w, 0f);
            // Restoring the timer throws away the cooldown Tick just set, so the forced attack
            // doesn't delay the regular one.
            w.timer = wasTimer;                                                 // keep the weapon's own rhythm
        }

        public virtual float FlatDamageBonus(RunController run, WeaponInstance w) => 0f;
        public virtual float TargetDamageFactor(RunController run, WeaponInstance w, Enemy e) => 1f;
        public virtual void OnKill(RunController run, WeaponInstance w, KillInfo kill) { }
        public virtual void OnHit(RunController run, WeaponInstance w, Enemy e, AttackInfo atk) { }

        // Minions (weapons without any just don't answer):
        public virtual bool HurtMinions(RunController run, WeaponInstance w, Vector2 pos, float radius, bool single) => false;
        public virtual void FindMinion(RunController run, WeaponInstance w, Vector2 from, ref Vector2 best, ref float bestSq) { }
        public virtual bool EatMinion(RunController run, WeaponInstance w, Vector2 pos, float radius) => false;
        public virtual int MinionCount(WeaponInstance w) => 0;
        public virtual void MinionPositions(RunController run, WeaponInstance w, List<Vector2> into) { }

        // What this weapon can do with a marked enemy:
        public virtual void Lure(RunController run, WeaponInstance w, Enemy e, ref Vector2? best, ref float bestSq) { }

        // A copy of this weapon's attack, fired as a plain shot with the weapon's speed and range
        public virtual void FireCopy(RunController run, WeaponInstance w, AttackInfo atk)
            => run.Projectiles.SpawnHero(w, atk, atk.origin, atk.dir,
                w.Config.projectileSpeed > 0f ? w.Config.projectileSpeed : 12f,
                w.Range + 1f, null, Props.Weapon("arrow", Shapes.Diamond), new Vector2(0.45f, 0.14f), false);

        // A copy of a query, safe to walk while hits change the live list
        protected static List<Enemy> Snapshot(List<Enemy> query) => new(query);
    }
}
