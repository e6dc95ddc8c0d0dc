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

        // Whether touching it does something; the run checks touches only for these.
        public virtual bool CanPickUp => true;
        // The tree node that shows this object's outline in the dark, if any.
        public virtual TreeEffect? SilhouetteNode => null;
        public virtual Sprite SilhouetteSprite => view != null ? view.sr.sprite : null;

        public virtual void Tick(RunController run, float dt) { }
        public abstract void OnTouch(RunController run);
        // A dash through the object, before the touch.
        public virtual void OnDash(RunController run) { }

        public virtual void Despawn(RunController run)
        {
            alive = false;
            run.Pool.Release(view);
            view = null;
        }
    }
}
