/*
 * Places a pooled remains sprite at a point, and touching it hands this object to the run's
 * BreakRemains.
 */
using UnityEngine;

namespace Teeth
{
    // Remains: broken by touch, they give gold.
    public class RemainsObject : ArenaObject
    {
        public RemainsObject(RunController run, Vector2 at)
        {
            pos = at;
            radius = 0.4f;
            view = run.Pool.Get(Props.Remains, Props.Tint(Props.Remains, Palette.Remains), 1);
            view.Position = at;
            view.SetScale(0.8f * Props.Scale(Props.Remains, 1.2f));
            // The turn comes from x alone, so equal x gives an equal angle: x = 5 gives 485 % 360
            // = 125.
            view.SetAngle(at.x * 97f % 360f);
        }

        public override void OnTouch(RunController run)
        {
            run.BreakRemains(this);
        }
    }
}
