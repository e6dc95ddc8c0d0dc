using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Drawn skins of the enemies: frames, pose and ground shadow.
    // Frames are World/Enemies/<id>_0, _1, ... (or a single World/Enemies/<id>); without them
    // the enemy has no look and is drawn as its shape.
    public static class EnemyArt
    {
        // Drawn figures overhang the body circle they stand on.
        public const float ArtScale = 1.5f;
        private const float FrameRate = 8f;
        private static readonly Dictionary<string, EnemyLook> s_Looks = new Dictionary<string, EnemyLook>();

        public static Sprite Shadow => Art.Or("World/Enemies/shadow", Shapes.Glow);

        public static EnemyLook For(EnemyConfig cfg)
        {
            EnemyLook look;
            if (s_Looks.TryGetValue(cfg.id, out look)) { return look; }
            List<Sprite> frames = new List<Sprite>();
            for (Sprite s; (s = Art.Get("World/Enemies/" + cfg.id + "_" + frames.Count)) != null;) { frames.Add(s); }
            if (frames.Count == 0)
            {
                Sprite single = Art.Get("World/Enemies/" + cfg.id);
                if (single != null) { frames.Add(single); }
            }
            // Pointed shapes turn to their facing, as the shape bodies do; flyers cast a smaller
            // shadow from higher up.
            look = frames.Count == 0 ? null : new EnemyLook
            {
                frames = frames.ToArray(),
                rotate = cfg.shape == EnemyShape.Triangle || cfg.shape == EnemyShape.Diamond,
                shadow = cfg.flying ? 0.45f : 0.7f
            };
            s_Looks[cfg.id] = look;
            return look;
        }

        // The walk cycle runs with the pace; standing still shows the first frame.
        public static Sprite Frame(EnemyLook look, float time, float phase, float rush)
        {
            if (look.frames.Length == 1 || rush < 0.05f) { return look.frames[0]; }
            int i = Mathf.FloorToInt((time + phase) * FrameRate * Mathf.Lerp(0.5f, 1f, rush));
            return look.frames[i % look.frames.Length];
        }

        // A hop and sway that grow with the pace; frost and stun hold the body still.
        public static void Pose(SpriteObj body, EnemyLook look, Vector2 pos, float size, bool flip, float rush, float time, float phase, bool freeze = false)
        {
            float pace = freeze ? 0f : rush;
            float step = Mathf.Sin((time + phase) * FrameRate * 0.5f * Mathf.PI);
            body.Position = pos + Vector2.up * (Mathf.Abs(step) * size * 0.06f * pace);
            body.SetScale(size * (1f + 0.04f * pace * step), size * (1f - 0.04f * pace * step));
            body.sr.flipX = flip;
            if (!look.rotate) { body.SetAngle(step * 5f * pace); }
        }

        public static void PlaceShadow(SpriteObj shadow, EnemyLook look, Vector2 pos, float size, float scale)
        {
            float width = size * look.shadow * scale;
            shadow.Position = pos + Vector2.down * (size * 0.38f);
            shadow.SetScale(width, width * 0.35f);
        }
    }

    // One enemy's skin: its frames, whether it turns to its facing, and its shadow size.
    public class EnemyLook
    {
        public Sprite[] frames;
        public bool rotate;
        public float shadow;

        public float Size(float radius) => radius * 2f * EnemyArt.ArtScale;
    }
}
