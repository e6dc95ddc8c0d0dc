using System;
using UnityEngine;

namespace Teeth
{
    // A ring arc that fills with a capture's progress.
    public class ArcProgress
    {
        public ArcProgress(SpritePool pool, Vector2 at, float radius, Color color)
        {
            throw new NotImplementedException();
        }

        public void Set(float fraction) => throw new NotImplementedException();
        public void Release() => throw new NotImplementedException();
    }
}
