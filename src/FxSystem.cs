using System;
using UnityEngine;

namespace Teeth
{
    // Short-lived world effects: flashes, rings, bursts, lines, telegraphs.
    public class FxSystem
    {
        public RunParticles Particles;

        public FxSystem(SpritePool pool)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt) => throw new NotImplementedException();
        public void Spawn(Sprite sprite, Vector2 at, float angle, Vector2 sizeFrom, Vector2 sizeTo, Color colorFrom, Color colorTo,
                          float time, int order, Vector2 velocity = default, bool face = false) => throw new NotImplementedException();
        public void Flash(Vector2 at, float radius, Color color, float time, int order) => throw new NotImplementedException();
        public void Bloom(Vector2 at, float radius, Color color, float time, int order) => throw new NotImplementedException();
        public void Ring(Vector2 at, float from, float to, Color color, float time, int order) => throw new NotImplementedException();
        public void Burst(Vector2 at, Color color, int count, float speed, float size = 0.15f, float life = 0.4f, int order = 10) => throw new NotImplementedException();
        public void Line(Vector2 a, Vector2 b, float width, Color color, float time, int order, bool fade) => throw new NotImplementedException();
        public void TelegraphCircle(Vector2 at, float radius, float time) => throw new NotImplementedException();
        public void TelegraphLine(Vector2 from, Vector2 to, float width, float time) => throw new NotImplementedException();
    }

    // Shared effect materials, created on first use.
    public static class FxMaterials
    {
        public static Material Unlit => throw new NotImplementedException();
        public static Material Solid => throw new NotImplementedException();

        public static Material Particles(Texture2D texture) => throw new NotImplementedException();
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
