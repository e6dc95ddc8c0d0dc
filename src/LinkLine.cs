using UnityEngine;

namespace Teeth
{
    // One attachment wire for LinkOverlay, in overlay-local pixels.
    public class LinkLine
    {
        public Vector2[] points;
        public bool bridged;
        public bool inactive;
    }
}
