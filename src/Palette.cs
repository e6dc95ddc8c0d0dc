/*
 * Holds the fixed interface and game-object colours as static readonly fields, each built once
 * from a 0xRRGGBB integer through Hex, plus an extension that swaps a colour's alpha.
 */
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Палитра интерфейса и игровых объектов.
    /// </summary>
    public static class Palette
    {
        /// <summary>Перевод RGB-int (0xRRGGBB) → Color.</summary>
        public static Color Hex(int rgb, float a = 1f)
        {
            // Each channel is its byte shifted down and masked, then divided by 255; for Danger's
            // 0xFF2B2B this gives r = 1 and g = b = 43/255 ≈ 0.169. Bits above the low 24 are
            // dropped, and alpha comes only from a.
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, a);
        }

        /// <summary>
        /// These static readonly values are computed once, when the class is first initialised, so
        /// changing one means editing the code rather than assigning at runtime.
        /// </summary>
        public static readonly Color GreatSoul = Hex(12098815);
        public static readonly Color WrathDark   = Hex( 5900816);
        public static readonly Color Wrath       = Hex(13836331);
        public static readonly Color WrathEmber  = Hex(16742973);
        public static readonly Color Background  = Hex( 591883);
        public static readonly Color Outside     = Hex( 328710);
        public static readonly Color Floor       = Hex(1446938);
        public static readonly Color FloorLine = Hex(1841697);
        public static readonly Color Wall        = Hex(2828080);
        public static readonly Color Obstacle    = Hex(3157046);
        public static readonly Color ObstacleTop = Hex(3946307);
        public static readonly Color Danger      = Hex(16722731);
        /// <summary>Danger (#FF2B2B) с альфой 35%.</summary>
        public static readonly Color DangerSoft = new Color(1f, 0.17f, 0.17f, 0.35f);
        public static readonly Color HeroAttack  = Hex(15266559);
        public static readonly Color Burn        = Hex(16757294);
        public static readonly Color Toxic       = Hex(10212186);
        public static readonly Color PaleGold    = Hex(15257740);
        public static readonly Color Soul        = Hex(11131391);
        public static readonly Color Frost       = Hex(13625589);
        public static readonly Color Bone        = Hex(15129795);
        public static readonly Color BoneLight  = Hex(16775139);
        public static readonly Color BoneShadow = Hex(10260600);
        public static readonly Color Silhouette  = Hex( 5661306);
        public static readonly Color RingSilhouette = Hex(11451606);
        public static readonly Color Hero           = Hex(13226718);
        public static readonly Color HeroCloak      = Hex( 4870496);
        public static readonly Color Shrine = Hex(7236216);
        public static readonly Color Remains = Hex(9077363);

        /// <summary>
        /// Color is a struct, so this returns a copy with the new alpha and leaves the caller's
        /// value unchanged.
        /// </summary>
        public static Color WithAlpha(this Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }
    }
}
