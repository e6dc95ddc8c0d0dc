using UnityEngine;

namespace Teeth
{
    /// <summary>Art lookup for arena props and pickups, plus the
    /// styling helpers that tell real art apart from placeholder shapes.</summary>
    public static class Props
    {
        /// <summary>Floor prop: Arena/floor.</summary>
        public static Sprite Floor => Art.World("Arena/floor");
        /// <summary>Chest: Arena/chest.</summary>
        public static Sprite Chest => Art.Or("World/Arena/chest", Shapes.Chest);
        /// <summary>Remains: Arena/remains.</summary>
        public static Sprite Remains => Art.Or("World/Arena/remains", Shapes.Cross);
        /// <summary>Heart pickup: Arena/heart.</summary>
        public static Sprite Heart => Art.Or("World/Arena/heart", Shapes.Heart);
        /// <summary>Soul pickup: Arena/soul.</summary>
        public static Sprite Soul => Art.Or("World/Arena/soul", Shapes.Glow);
        /// <summary>Coin pickup: Arena/coin.</summary>
        public static Sprite Coin => Art.Or("World/Arena/coin", Shapes.Diamond);
        /// <summary>
        /// Shrine and blood altar share the obelisk shape when their art is missing, so only the
        /// art tells them apart.
        /// </summary>
        public static Sprite Shrine => Art.Or("World/Arena/shrine", Shapes.Obelisk);
        /// <summary>
        /// Falls back to the same obelisk as the shrine.
        /// </summary>
        public static Sprite BloodAltar => Art.Or("World/Arena/blood_altar", Shapes.Obelisk);
        /// <summary>Tooth pickup: Arena/tooth.</summary>
        public static Sprite Tooth => Art.Or("World/Arena/tooth", Shapes.Tooth);
        /// <summary>Obstacle prop: Arena/gum.</summary>
        public static Sprite Gum => Art.World("Arena/gum");
        /// <summary>Enemy projectile: Arena/bullet.</summary>
        public static Sprite Bullet => Art.Or("World/Arena/bullet", Shapes.Circle);
        /// <summary>Healing drink pickup: Arena/flask.</summary>
        public static Sprite Flask => Art.Or("World/Arena/flask", Shapes.Flask);
        /// <summary>Puddle: Arena/puddle.</summary>
        public static Sprite Puddle => Art.Or("World/Arena/puddle", Shapes.Circle);
        /// <summary>A weapon's drawing from World/Weapons/&lt;name&gt;.
        /// Falls back to the given shape.</summary>
        public static Sprite Weapon(string name, Sprite fallback) =>
            Art.Or("World/Weapons/" + name, fallback);

        /// <summary>Scale factors that draw a sprite whose content has size
        /// `content` at a target content SIZE in each axis.</summary>
        public static Vector2 Stretch(Vector2 content, Vector2 size) =>
            new Vector2(size.x / content.x, size.y / content.y);

        /// <summary>The arena's obstacle art, picked from one of three variants
        /// by position, so a prop at a given spot always looks the same.</summary>
        public static Sprite Obstacle(Vector2 pos)
        {
            // Mixes the floored, scaled coordinates with two primes and wraps to 0..2; Abs keeps
            // the remainder non-negative when the sum is negative. Example: pos (1, 1) gives 7*31
            // + 3*17 = 268, and 268 % 3 = 1.
            int variant = Mathf.Abs(Mathf.FloorToInt(pos.x * 7.13f) * 31 +
                Mathf.FloorToInt(pos.y * 3.71f) * 17) % 3;
            // Variants are numbered from 1, so the 0..2 result is shifted up by one to pick
            // obstacle_1 to obstacle_3.
            return Art.World("Arena/obstacle_" + (variant + 1));
        }

        /// <summary>True when real art loaded in place of a placeholder: colors
        /// should then go neutral (white) so pack pixels draw as intended —
        /// UNLESS the texture name starts with "teeth_": those are the game's
        /// own procedural fallbacks, which keep their shape color.</summary>
        public static bool IsArt(Sprite s) =>
            s != null && s.texture != null && !s.texture.name.StartsWith("teeth_");

        /// <summary>Shape color for placeholders; neutral when art is present.</summary>
        public static Color Tint(Sprite s, Color shapeColor) =>
            IsArt(s) ? new Color(1f, 1f, 1f, shapeColor.a) : shapeColor;

        /// <summary>Shape scale for placeholders; the given scale when art is
        /// present.</summary>
        public static float Scale(Sprite s, float artScale) => IsArt(s) ? artScale : 1f;
    }
}
