/*
 * Plain data holder for a station's id, title, action, position, rectangle, label position, glow
 * and locked flag.
 */
using UnityEngine;

namespace Teeth
{
    public class HubStation
    {
        public string id;
        public string title;
        public string action;
        public Vector2 pos;
        public Rect zone;
        public Vector2 labelPos;
        public float glow;
        public bool locked;
    }
}
