// Stand-in for the Unity engine, written from this project's callers.

namespace UnityEngine.Rendering.Universal
{
    /// Lights nothing: holds what it is given.
    public class Light2D : Behaviour
    {
        public enum LightType { Point, Global }

        public LightType lightType { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
