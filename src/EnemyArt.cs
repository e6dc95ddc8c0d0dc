using System;
using UnityEngine;

namespace Teeth
{
    // Drawn skins of the enemies: frames, pose and ground shadow.
    public static class EnemyArt
    {
        public static Sprite Shadow => throw new NotImplementedException();

        public static EnemyLook For(EnemyConfig cfg) => throw new NotImplementedException();
        public static Sprite Frame(EnemyLook look, float time, float phase, float rush) => throw new NotImplementedException();

        public static void Pose(SpriteObj body, EnemyLook look, Vector2 pos, float size, bool flip, float rush, float time, float phase, bool freeze = false)
        {
            throw new NotImplementedException();
        }

        public static void PlaceShadow(SpriteObj shadow, EnemyLook look, Vector2 pos, float size, float scale) => throw new NotImplementedException();
    }

    // One enemy's skin: its frames, whether it turns to its facing, and its shadow size.
    public class EnemyLook
    {
        public Sprite[] frames;
        public bool rotate;
        public float shadow;

        public float Size(float radius) => throw new NotImplementedException();
    }
}
