using System;
using UnityEngine;

namespace Teeth
{
    // The hero: movement, dash, hearts and death.
    public class Player
    {
        public Vector2 pos;
        public Vector2 moveDir;
        public Vector2 lastDir;
        public int hearts;

        public bool Dashing { get; private set; }
        public bool DeathDone { get; private set; }
        public float Radius => throw new NotImplementedException();
        public float BaseSpeed => throw new NotImplementedException();
        public float CurrentSpeed => throw new NotImplementedException();

        public Player(RunController run, PlayerConfig config, int hearts, int dashes)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt, Vector2 move, bool dash) => throw new NotImplementedException();
        public bool Hurt(string source) => throw new NotImplementedException();
        public void Die() => throw new NotImplementedException();
        public void TickDeath(float dt) => throw new NotImplementedException();
        public void SetVisible(bool visible) => throw new NotImplementedException();
        public void ResetWeaponHooks() => throw new NotImplementedException();
    }
}
