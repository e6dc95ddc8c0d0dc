using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The arena floor: its bounds and the obstacles on it.
    public class Arena
    {
        public Rect bounds;

        public Arena(float size)
        {
            throw new NotImplementedException();
        }

        public void BuildVisuals(SpritePool pool) => throw new NotImplementedException();
        public bool Blocked(Vector2 p, float radius) => throw new NotImplementedException();
        public Vector2 ClampInside(Vector2 p, float margin) => throw new NotImplementedException();
        public void Resolve(ref Vector2 pos, float radius) => throw new NotImplementedException();
    }

    // One object the generator places in the arena at the start of a run.
    public class ArenaSpawn
    {
        public string kind;
        public Vector2 pos;
    }

    public static class ArenaGenerator
    {
        public static IEnumerable<ArenaSpawn> Generate(ArenaConfig config, DifficultyConfig difficulty, List<string> treeNodes, int seed)
        {
            throw new NotImplementedException();
        }
    }

    public static class ArenaObjectFactory
    {
        public static void Create(RunController run, ArenaSpawn spawn) => throw new NotImplementedException();
    }
}
