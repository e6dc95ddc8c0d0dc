// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    // Any name is found; the stand-in draws nothing with it.
    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    // Holds a colour; the stand-in's materials all have a _Color property.
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            name = shader.name;
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            shader = source.shader;
            mainTexture = source.mainTexture;
        }

        public bool HasProperty(string name) => name == "_Color";
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        private static Material s_Default;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        // Starts with the shared built-in sprite material, as Unity's does.
        public SpriteRenderer()
        {
            if (s_Default == null) s_Default = new Material { name = "Sprites-Default" };
            sharedMaterial = s_Default;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// Stand-in: the screen's width over height, 16:9 unless set.
        public float aspect { get; set; } = 16f / 9f;

        // Orthographic projection about the camera's position and z rotation: (0,0) bottom left, (1,1) top right.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // This projects orthographically even when orthographic is false, unlike Unity, which
            // uses a perspective projection for such a camera.
            Quaternion q = transform.rotation;
            float a = -2f * MathF.Atan2(q.z, q.w);
            Vector3 d = position - transform.position;
            float x = d.x * MathF.Cos(a) - d.y * MathF.Sin(a), y = d.x * MathF.Sin(a) + d.y * MathF.Cos(a);
            return new Vector3(0.5f + x / (2f * orthographicSize * aspect), 0.5f + y / (2f * orthographicSize), d.z);
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class Font : Object
    {
        // The file names (without extension) of the font files under /usr/share/fonts.
        public static string[] GetOSInstalledFontNames()
        {
            const string Dir = "/usr/share/fonts";
            if (!Directory.Exists(Dir)) return new string[0];
            string[] kinds = { ".ttf", ".otf", ".ttc" };
            return Directory.GetFiles(Dir, "*", SearchOption.AllDirectories)
                .Where(f => kinds.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(Path.GetFileNameWithoutExtension).Distinct().ToArray();
        }
    }
}
