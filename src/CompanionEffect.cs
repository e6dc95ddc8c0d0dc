using UnityEngine;

namespace Teeth
{
    // A companion effect: anything your wedges can carry. A weapon collects them from its pile and its neighbors.
    // Write what an effect DOES; the platform owns the links.
    public abstract class CompanionEffect
    {
        // The weapon is ready (link.level is your level of THIS effect).
        // Apply link.efficiency's share of each per-effect bonus (below 1 for a bridged link, 1 for the real pile)
        public virtual void OnWeaponInit(RunController run, WeaponInstance w, CompanionLink link) { }
        // About to fire: hand weapon-wide values out through AttackInfo.
        public virtual void OnAttack(RunController run, WeaponInstance w, AttackInfo atk, CompanionLink link) { }
        public virtual void OnHit(RunController run, WeaponInstance w, HitInfo hit, CompanionLink link) { }     // damage already counted
        public virtual void OnAfterHit(RunController run, WeaponInstance w, HitInfo hit, CompanionLink link) { }
        public virtual void OnKill(RunController run, WeaponInstance w, KillInfo kill, CompanionLink link) { }    // one of YOUR enemies just fell
        public virtual void OnAnyKill(RunController run, WeaponInstance w, Enemy dead, CompanionLink link) { }   // ANY enemy just fell
        public virtual void OnMinionGone(RunController run, WeaponInstance w, Vector2 pos, CompanionLink link) { }// one of YOUR minions just fell
        public virtual void OnWeaponBurned(RunController run, WeaponInstance w, CompanionLink link) { }         // this wedge just wore out
        public virtual void Tick(RunController run, WeaponInstance w, CompanionLink link, float dt) { }         // every frame this effect is in the pile

        // The link's live counter for the in-run inspector: an effect with a meaningful count reports it as
        // a ring filling plus its number. Return true AND set fill (0-1, the shape in the ring) and
        // text (drawn in the ring's middle; null = the fill alone).
        public virtual bool Status(RunController run, WeaponInstance w, CompanionLink link, out float fill, out string text)
        { fill = 0f; text = null; return false; }

        // Shared readouts for link statuses: a percentage of a 0-1 bonus, and a hits-till-it-fires countdown.
        protected static string Pct(float value) => Mathf.RoundToInt(value * 100f).ToString();
        protected static bool Countdown(int count, int every, out float fill, out string text)
        {
            // every is at least 1 so the modulo never divides by zero.
            every = Mathf.Max(1, every);
            int m = count % every;
            // For example count 7, every 3: fill 1/3 and the text shows 2 hits left.
            fill = (float)m / every;
            text = (every - m).ToString();
            return true;
        }
    }

}
