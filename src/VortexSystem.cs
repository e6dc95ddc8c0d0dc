using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The maw: the ring of teeth whose radius follows the time left.
    public class VortexSystem
    {
        public readonly List<ToothSector> sectors = new List<ToothSector>();
        public float DrainRate { get; set; }
        public float Wander { get; set; }
        public VortexConfig Config { get; private set; }
        public float T { get; private set; }
        public Vector2 C { get; private set; }
        public float Radius { get; private set; }
        public float VisualRadius { get; private set; }
        public bool Expanding { get; private set; }
        public bool Shifting { get; private set; }
        public bool CloseFinished { get; private set; }
        public Vector2 BossCenter => throw new NotImplementedException();

        public VortexSystem(VortexConfig config, float startTime, Rect bounds)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt, Vector2 playerPos) => throw new NotImplementedException();
        public void AddTime(float seconds) => throw new NotImplementedException();
        public float Drain(float seconds) => throw new NotImplementedException();
        public bool Inside(Vector2 p, float margin) => throw new NotImplementedException();
        public void Pin(Vector2 center, float radius) => throw new NotImplementedException();
        public void Freeze() => throw new NotImplementedException();
        public void Unfreeze() => throw new NotImplementedException();
        public void SetFrozenRadius(float radius) => throw new NotImplementedException();
        public void StartClosing() => throw new NotImplementedException();
    }

    // A sector of the ring whose teeth bite inward (the jaw boss's maw attack).
    public class ToothSector
    {
        public float angle;
        public float halfWidth;
        public float depth;
        public float extend;
        public bool telegraph;
    }
}
