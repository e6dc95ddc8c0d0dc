using UnityEngine;

namespace Teeth
{
    // A pooled sprite: its object, transform and renderer. Angles are in degrees; shapes point along +x.
    public class SpriteObj
    {
        public GameObject go;
        public Transform tr;
        public SpriteRenderer sr;

        public Vector2 Position { set => tr.position = new Vector3(value.x, value.y, 0f); }

        public void SetAngle(float degrees) => tr.rotation = Quaternion.Euler(0f, 0f, degrees);
        public void Point(Vector2 dir) => SetAngle(Geo.Angle(dir));
        public void SetScale(float size) => SetScale(size, size);
        public void SetScale(float x, float y) => tr.localScale = new Vector3(x, y, 1f);
    }
}
