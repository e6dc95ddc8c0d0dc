using System;
using UnityEngine;

namespace Teeth
{
    // Placeholder shapes, one sprite per name; UseArt swaps in drawn art where it exists.
    public static class Shapes
    {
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

        public static Sprite ForEnemy(EnemyShape shape) => throw new NotImplementedException();
        public static void UseArt() => throw new NotImplementedException();
    }

    // Art from Resources, with the fallbacks its callers expect.
    public static class Art
    {
        public static Sprite Get(string path) => throw new NotImplementedException();
        public static Sprite Or(string path, Sprite fallback) => throw new NotImplementedException();
        public static Sprite World(string path) => throw new NotImplementedException();
    }
}
