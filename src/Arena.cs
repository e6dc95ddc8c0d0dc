using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The arena floor: its bounds and the obstacles on it.
    public class Arena
    {
        private const float WallWidth = 0.4f;

        public Rect bounds;

        private readonly List<ArenaSpawn> m_Obstacles = new List<ArenaSpawn>();
        private SpritePool m_Pool;

        // A square of the given side, centred on the origin.
        public Arena(float size)
        {
            bounds = new Rect(-size * 0.5f, -size * 0.5f, size, size);
        }

        public void BuildVisuals(SpritePool pool)
        {
            m_Pool = pool;
            float w = bounds.width, h = bounds.height;
            Vector2 c = new Vector2(bounds.xMin + w * 0.5f, bounds.yMin + h * 0.5f);
            SpriteObj floor = pool.Get(Shapes.Square, Palette.Floor, -10);
            floor.Position = c;
            floor.SetScale(w, h);
            // The four walls frame the floor from outside.
            for (int i = 0; i < 4; i++)
            {
                bool side = i >= 2;
                float sign = i % 2 == 0 ? -1f : 1f;
                SpriteObj wall = pool.Get(Shapes.Square, Palette.Wall, -10);
                wall.Position = c + (side ? new Vector2(sign * (w + WallWidth) * 0.5f, 0f) : new Vector2(0f, sign * (h + WallWidth) * 0.5f));
                wall.SetScale(side ? WallWidth : w + 2f * WallWidth, side ? h : WallWidth);
            }
            foreach (ArenaSpawn o in m_Obstacles) { Draw(o); }
        }

        public void AddObstacle(Vector2 at, float radius)
        {
            ArenaSpawn o = new ArenaSpawn { kind = ArenaSpawn.Obstacle, pos = at, radius = radius };
            m_Obstacles.Add(o);
            if (m_Pool != null) { Draw(o); }
        }

        // A circle is blocked when it leaves the arena or overlaps an obstacle.
        public bool Blocked(Vector2 p, float radius)
        {
            if (ClampInside(p, radius) != p) { return true; }
            foreach (ArenaSpawn o in m_Obstacles)
            {
                float reach = radius + o.radius;
                if ((p - o.pos).sqrMagnitude < reach * reach) { return true; }
            }
            return false;
        }

        // Keeps p at least margin inside the walls; a negative margin lets it out that far.
        public Vector2 ClampInside(Vector2 p, float margin) => ClampInside(bounds, p, margin);

        // The margin is at most half the rect, so a narrow rect still holds p at its middle.
        public static Vector2 ClampInside(Rect rect, Vector2 p, float margin)
        {
            float mx = Mathf.Min(margin, rect.width * 0.5f);
            float my = Mathf.Min(margin, rect.height * 0.5f);
            return new Vector2(Mathf.Clamp(p.x, rect.xMin + mx, rect.xMax - mx),
                Mathf.Clamp(p.y, rect.yMin + my, rect.yMax - my));
        }

        // Pushes a circle out of the obstacles it overlaps, then back inside the walls.
        public void Resolve(ref Vector2 pos, float radius)
        {
            foreach (ArenaSpawn o in m_Obstacles)
            {
                Vector2 d = pos - o.pos;
                float reach = radius + o.radius;
                float sq = d.sqrMagnitude;
                if (sq >= reach * reach) { continue; }
                float m = Mathf.Sqrt(sq);
                pos = o.pos + (m > 0.0001f ? d / m : Vector2.up) * reach;
            }
            pos = ClampInside(pos, radius);
        }

        private void Draw(ArenaSpawn o)
        {
            Sprite sprite = Props.Obstacle(o.pos) ?? Shapes.Circle;
            SpriteObj view = m_Pool.Get(sprite, Props.Tint(sprite, Palette.Obstacle), 2);
            view.Position = o.pos;
            view.SetScale(o.radius * 2f * Props.Scale(sprite, 1.3f));
        }
    }

    // One object the generator places in the arena at the start of a run.
    public class ArenaSpawn
    {
        public const string Obstacle = "obstacle";
        public const string Remains = "remains";
        public const string BloodAltar = "blood_altar";

        public string kind;
        public Vector2 pos;
        public float radius;
    }

    public static class ArenaGenerator
    {
        // The free space kept between placed things, wide enough to walk through.
        private const float Gap = 1.2f;

        public static IEnumerable<ArenaSpawn> Generate(ArenaConfig config, DifficultyConfig difficulty, List<string> treeNodes, int seed)
        {
            System.Random rng = new System.Random(seed);
            List<ArenaSpawn> spawns = new List<ArenaSpawn>();
            for (int i = 0; i < config.obstacles; i++)
            {
                Place(spawns, rng, config, ArenaSpawn.Obstacle, Range(rng, config.obstacleRadius.x, config.obstacleRadius.y));
            }
            // Remains lie only on tiers that pay gold for them.
            int remains = difficulty.remainsGold.y > 0 ? config.remains : 0;
            for (int i = 0; i < remains; i++) { Place(spawns, rng, config, ArenaSpawn.Remains, 0.4f); }
            // Each blood altar node of the tree places as many altars as its value, at least one.
            int altars = 0;
            foreach (string id in treeNodes)
            {
                TreeNodeConfig node = GameDatabase.I.Node(id);
                if (node != null && node.effect == TreeEffect.BloodAltars) { altars += Mathf.Max(1, Mathf.RoundToInt(node.value)); }
            }
            for (int i = 0; i < altars; i++) { Place(spawns, rng, config, ArenaSpawn.BloodAltar, 0.6f); }
            return spawns;
        }

        // Up to 30 tries for a free spot outside the clear start circle; a crowded arena gets fewer.
        private static void Place(List<ArenaSpawn> spawns, System.Random rng, ArenaConfig config, string kind, float radius)
        {
            float half = config.size * 0.5f - radius - Gap;
            for (int tries = 0; tries < 30; tries++)
            {
                Vector2 p = new Vector2(Range(rng, -half, half), Range(rng, -half, half));
                if (p.magnitude < config.clearRadius + radius) { continue; }
                if (spawns.Exists(s => (s.pos - p).magnitude < s.radius + radius + Gap)) { continue; }
                spawns.Add(new ArenaSpawn { kind = kind, pos = p, radius = radius });
                return;
            }
        }

        private static float Range(System.Random rng, float a, float b)
        {
            return a + (b - a) * (float)rng.NextDouble();
        }
    }

    public static class ArenaObjectFactory
    {
        public static void Create(RunController run, ArenaSpawn spawn)
        {
            switch (spawn.kind)
            {
                case ArenaSpawn.Obstacle: run.Arena.AddObstacle(spawn.pos, spawn.radius); break;
                case ArenaSpawn.Remains: run.AddObject(new RemainsObject(run, spawn.pos)); break;
                case ArenaSpawn.BloodAltar: run.AddObject(new BloodAltarObject(run, spawn.pos)); break;
            }
        }
    }
}
