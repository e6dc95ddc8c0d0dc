using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Copper Wire (shared): the weapon's lightning jumps to more targets and reaches
    /// wider; the strongest link applied wins.
    /// </summary>
    [Id("copper_wire")]
    public class CopperWireEffect : CompanionEffect
    {
        public override void OnWeaponInit(RunController run, WeaponInstance w, CompanionLink link)
        {
            // Takes the largest value across links rather than adding them, so several links do
            // not stack.
            w.lightningJumpBonus = Mathf.Max(w.lightningJumpBonus, Mathf.RoundToInt(link.Value));
            w.lightningRadiusBonus = Mathf.Max(w.lightningRadiusBonus, link.Bonus(link.Value2));
        }
    }
}
