using System;
using UnityEngine;

namespace Teeth
{
    // Something lying in the arena that the hero can touch: shrines, chests, remains, altars, hearts.
    public abstract class ArenaObject
    {
        public Vector2 pos;
        public float radius;
        public bool alive = true;
        public SpriteObj view;

        public virtual bool CanPickUp => throw new NotImplementedException();
        public virtual TreeEffect? SilhouetteNode => throw new NotImplementedException();
        public virtual Sprite SilhouetteSprite => throw new NotImplementedException();

        public virtual void Tick(RunController run, float dt) => throw new NotImplementedException();
        public virtual void OnTouch(RunController run) => throw new NotImplementedException();
        public virtual void OnDash(RunController run) => throw new NotImplementedException();
        public virtual void Despawn(RunController run) => throw new NotImplementedException();
    }
}
