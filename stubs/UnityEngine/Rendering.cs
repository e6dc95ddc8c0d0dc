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
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; }
    }

    // Holds a colour; the stand-in's materials all have a _Color property.
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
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
