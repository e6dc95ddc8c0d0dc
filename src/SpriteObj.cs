using System;
using UnityEngine;

namespace Teeth
{
    // A pooled sprite: its object, transform and renderer.
    public class SpriteObj
    {
        public GameObject go;
        public Transform tr;
        public SpriteRenderer sr;

        public Vector2 Position { set => throw new NotImplementedException(); }

        public void SetAngle(float degrees) => throw new NotImplementedException();
        public void Point(Vector2 dir) => throw new NotImplementedException();
        public void SetScale(float size) => throw new NotImplementedException();
        public void SetScale(float x, float y) => throw new NotImplementedException();
    }
}
