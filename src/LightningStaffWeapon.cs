using UnityEngine;

namespace Teeth
{
    // The lightning staff; its shock tint is shared with the enemy view.
    public class LightningStaffWeapon
    {
        public static readonly Color ShockColor = Palette.Hex(0x9FD9FF);
    }
}
