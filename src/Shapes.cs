/*
 * Builds one blank sprite per shape name when the class is first used, and UseArt reassigns every
 * property to loaded art, falling back per name to that same blank. Pick caches the blanks by
 * name, so a later Fill(true) makes no new textures and any shape without art keeps the sprite it
 * already had. The smoke sheet is a texture rather than a sprite, taken from the loaded art or
 * else from the blank smoke sprite's texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Placeholder shapes, one blank sprite per name, one world unit across; UseArt swaps in drawn
    // art (World/Shapes/<name>) where it exists. Placeholder textures are named "teeth_<name>",
    // which Props.IsArt reads as no art.
    public static class Shapes
    {
        /// <summary>
        /// Used both as the texture size and as pixels-per-unit in Sprite.Create, so a blank spans
        /// 64 / 64 = 1 world unit.
        /// </summary>
        private const int Pixels = 64;
        /// <summary>
        /// Blank sprites keyed by shape name, created once and kept for the life of the program.
        /// </summary>
        private static readonly Dictionary<string, Sprite> s_Blank = new Dictionary<string, Sprite>();

        public static Sprite Circle { get; private set; }
        public static Sprite Square { get; private set; }
        public static Sprite Diamond { get; private set; }
        public static Sprite Triangle { get; private set; }
        public static Sprite Star { get; private set; }
        public static Sprite Cross { get; private set; }
        public static Sprite Ring { get; private set; }
        public static Sprite RingThin { get; private set; }
        public static Sprite Arc { get; private set; }
        public static Sprite Glow { get; private set; }
        public static Sprite Hole { get; private set; }
        public static Sprite Heart { get; private set; }
        public static Sprite Chest { get; private set; }
        public static Sprite Flask { get; private set; }
        public static Sprite Obelisk { get; private set; }
        public static Sprite Tooth { get; private set; }
        public static Sprite Maw { get; private set; }
        public static Texture2D SmokeSheet { get; private set; }

        static Shapes() { Fill(false); }

        /// <summary>
        /// Only Square, Triangle and Diamond get their own sprite; any other EnemyShape value draws
        /// as Circle.
        /// </summary>
        public static Sprite ForEnemy(EnemyShape shape)
        {
            switch (shape)
            {
                case EnemyShape.Square: return Square;
                case EnemyShape.Triangle: return Triangle;
                case EnemyShape.Diamond: return Diamond;
                default: return Circle;
            }
        }

        public static void UseArt() => Fill(true);

        private static void Fill(bool art)
        {
            Circle = Pick("circle", art); Square = Pick("square", art); Diamond = Pick("diamond", art);
            Triangle = Pick("triangle", art); Star = Pick("star", art); Cross = Pick("cross", art);
            Ring = Pick("ring", art); RingThin = Pick("ring_thin", art); Arc = Pick("arc", art);
            Glow = Pick("glow", art); Hole = Pick("hole", art); Heart = Pick("heart", art);
            Chest = Pick("chest", art); Flask = Pick("flask", art); Obelisk = Pick("obelisk", art);
            Tooth = Pick("tooth", art); Maw = Pick("maw", art);
            // Looked up only in art mode; the blank "smoke" sprite exists just to supply this
            // fallback texture and has no property of its own.
            Texture2D smoke = art ? Resources.Load<Texture2D>("World/Shapes/smoke") : null;
            SmokeSheet = smoke != null ? smoke : Pick("smoke", false).texture;
        }

        private static Sprite Pick(string name, bool art)
        {
            Sprite blank;
            // On the first call for a name the texture and sprite are made; later calls reuse
            // them, so the fallback handed to Art.Or is the sprite from the earlier fill.
            if (!s_Blank.TryGetValue(name, out blank))
            {
                var texture = new Texture2D(Pixels, Pixels) { name = "teeth_" + name };
                s_Blank[name] = blank = Sprite.Create(texture, new Rect(0f, 0f, Pixels, Pixels), new Vector2(0.5f, 0.5f), Pixels);
                blank.name = name;
            }
            return art ? Art.Or("World/Shapes/" + name, blank) : blank;
        }
    }

    // Art from Resources; a missing picture gives null (Get, World) or the fallback (Or).
    public static class Art
    {
        public static Sprite Get(string path) => Resources.Load<Sprite>(path);

        public static Sprite Or(string path, Sprite fallback)
        {
            Sprite s = Get(path);
            return s != null ? s : fallback;
        }

        // World art lives under World/.
        public static Sprite World(string path) => Get("World/" + path);
    }
}
