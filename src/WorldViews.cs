using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The abyss behind the maw's teeth.
    public class AbyssVoidView
    {
        public AbyssVoidView(SpritePool pool)
        {
            throw new NotImplementedException();
        }

        public void Draw(Vector2 center, float radius, float dt, bool bossPhase, float darkness, Vector2 focus) => throw new NotImplementedException();
    }

    // Outlines of arena objects hidden in the dark.
    public class SilhouetteView
    {
        public SilhouetteView(RunController run)
        {
            throw new NotImplementedException();
        }

        public void Draw(List<ArenaObject> objects) => throw new NotImplementedException();
    }

    // Marks drawn over enemies (bars, statuses).
    public class EnemyOverlay
    {
        public EnemyOverlay(RunController run)
        {
            throw new NotImplementedException();
        }

        public void Draw(float dt) => throw new NotImplementedException();
        public void Clear() => throw new NotImplementedException();
    }
}
