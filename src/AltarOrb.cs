using System;
using UnityEngine;

namespace Teeth
{
    // A reward sphere around a shrine's altar.
    public class AltarOrb
    {
        public AltarOrb(SpritePool pool, string art, Sprite icon, Color glow, Color color, Vector2 at, float radius)
        {
            throw new NotImplementedException();
        }

        public static Vector2[] Places(RunController run, Vector2 at, float distance, float radius) => throw new NotImplementedException();

        public void Update(float pulse, float alpha) => throw new NotImplementedException();
        public void Release() => throw new NotImplementedException();
    }
}
