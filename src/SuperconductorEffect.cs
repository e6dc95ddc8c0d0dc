using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Superconductor (shared): the weapon gains a superconduct bonus per frost stack and
    /// a number of free lightning jumps; the strongest link applied wins.
    /// </summary>
    [Id("superconductor")]
    public class SuperconductorEffect : CompanionEffect
    {
        public override void OnWeaponInit(RunController run, WeaponInstance w, CompanionLink link)
        {
            // As with the other shared effects, Max keeps the strongest link only.
            w.superconductPerFrost =
                Mathf.Max(w.superconductPerFrost, link.Bonus(link.Value));
            w.superconductFreeJumps =
                Mathf.Max(w.superconductFreeJumps, Mathf.RoundToInt(link.Value2));
        }
    }
}
