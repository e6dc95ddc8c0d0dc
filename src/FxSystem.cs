using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Short-lived world effects: flashes, rings, bursts, lines, telegraphs. Each is a pooled sprite
    // that moves, scales and fades from its start to its end values and is released when its time is up.
    public class FxSystem
    {
        // Telegraphs lie on the unlit ground layer, under the bodies.
        private const int TelegraphOrder = -4;

        private class Item
        {
            public SpriteObj obj;
            public Vector2 pos, velocity, sizeFrom, sizeTo;
            public Color colorFrom, colorTo;
            public float angle, age, time;
            public bool face;
        }

        private readonly SpritePool m_Pool;
        private readonly List<Item> m_Items = new List<Item>();
        public RunParticles Particles;

        public FxSystem(SpritePool pool)
        {
            m_Pool = pool;
        }

        public void Tick(float dt)
        {
            for (int i = m_Items.Count - 1; i >= 0; i--)
            {
                Item it = m_Items[i];
                it.age += dt;
                if (it.age < it.time)
                {
                    it.pos += it.velocity * dt;
                    Place(it);
                    continue;
                }
                m_Pool.Release(it.obj);
                m_Items[i] = m_Items[m_Items.Count - 1];
                m_Items.RemoveAt(m_Items.Count - 1);
            }
            Particles?.Tick();
        }

        // With face, the sprite turns to its velocity instead of keeping the angle.
        public void Spawn(Sprite sprite, Vector2 at, float angle, Vector2 sizeFrom, Vector2 sizeTo, Color colorFrom, Color colorTo,
                          float time, int order, Vector2 velocity = default, bool face = false)
        {
            var it = new Item
            {
                obj = m_Pool.Get(sprite, colorFrom, order), pos = at, velocity = velocity, sizeFrom = sizeFrom, sizeTo = sizeTo,
                colorFrom = colorFrom, colorTo = colorTo, angle = angle, time = time, face = face
            };
            Place(it);
            m_Items.Add(it);
        }

        public void Flash(Vector2 at, float radius, Color color, float time, int order)
        {
            Vector2 size = Vector2.one * radius * 2f;
            Spawn(Shapes.Circle, at, 0f, size, size, color, color.WithAlpha(0f), time, order);
        }

        // A soft glow that swells as it fades.
        public void Bloom(Vector2 at, float radius, Color color, float time, int order)
        {
            Spawn(Shapes.Glow, at, 0f, Vector2.one * radius * 2f, Vector2.one * radius * 3f, color, color.WithAlpha(0f), time, order);
        }

        public void Ring(Vector2 at, float from, float to, Color color, float time, int order)
        {
            Spawn(Shapes.Ring, at, 0f, Vector2.one * from * 2f, Vector2.one * to * 2f, color, color.WithAlpha(0f), time, order);
        }

        // Specks flying out in random directions, shrinking and fading.
        public void Burst(Vector2 at, Color color, int count, float speed, float size = 0.15f, float life = 0.4f, int order = 10)
        {
            for (int i = 0; i < count; i++)
            {
                Vector2 velocity = Geo.Dir(Random.Range(0f, 360f)) * speed * Random.Range(0.4f, 1f);
                Spawn(Shapes.Circle, at, 0f, Vector2.one * size, Vector2.zero, color, color.WithAlpha(0f),
                    life * Random.Range(0.6f, 1f), order, velocity);
            }
        }

        public void Line(Vector2 a, Vector2 b, float width, Color color, float time, int order, bool fade)
        {
            Vector2 size = new Vector2((b - a).magnitude, width);
            Spawn(Shapes.Square, (a + b) * 0.5f, Geo.Angle(b - a), size, size, color, fade ? color.WithAlpha(0f) : color, time, order);
        }

        // The danger zone's outline stays while its fill grows to meet it when the blow lands.
        public void TelegraphCircle(Vector2 at, float radius, float time)
        {
            Vector2 size = Vector2.one * radius * 2f;
            Spawn(Shapes.RingThin, at, 0f, size, size, Palette.Danger, Palette.Danger, time, TelegraphOrder);
            Spawn(Shapes.Circle, at, 0f, Vector2.zero, size, Palette.DangerSoft, Palette.DangerSoft, time, TelegraphOrder);
        }

        // The lane's faint strip stays while its core widens to full width when the blow lands.
        public void TelegraphLine(Vector2 from, Vector2 to, float width, float time)
        {
            Vector2 size = new Vector2((to - from).magnitude, width);
            float angle = Geo.Angle(to - from);
            Vector2 mid = (from + to) * 0.5f;
            Spawn(Shapes.Square, mid, angle, size, size, Palette.DangerSoft, Palette.DangerSoft, time, TelegraphOrder);
            Spawn(Shapes.Square, mid, angle, new Vector2(size.x, 0f), size, Palette.DangerSoft, Palette.DangerSoft, time, TelegraphOrder);
        }

        private static void Place(Item it)
        {
            float t = it.time > 0f ? it.age / it.time : 1f;
            it.obj.Position = it.pos;
            it.obj.SetAngle(it.face && it.velocity.sqrMagnitude > 0f ? Geo.Angle(it.velocity) : it.angle);
            Vector2 size = Vector2.Lerp(it.sizeFrom, it.sizeTo, t);
            it.obj.SetScale(size.x, size.y);
            it.obj.sr.color = Color.Lerp(it.colorFrom, it.colorTo, t);
        }
    }

    // Shared effect materials, created on first use.
    public static class FxMaterials
    {
        private static Material s_Unlit;
        private static Material s_Solid;

        // Sprites drawn without the scene's lights.
        public static Material Unlit => s_Unlit ?? (s_Unlit = new Material(Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default")));
        // Draws the sprite's shape in the renderer's colour alone (hit flashes, silhouettes).
        public static Material Solid => s_Solid ?? (s_Solid = new Material(Shader.Find("Teeth/SolidSprite")));

        // One new material per particle system, so each can be tinted on its own.
        public static Material Particles(Texture2D texture) =>
            new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit")) { mainTexture = texture };
    }

    // Sorting orders of the effect layers.
    public static class Layer
    {
        public const int Ground = -9;
        public const int FxParticles = 14;
        public const int Fx = 16;
        public const int FxHighlight = 20;
    }
}
