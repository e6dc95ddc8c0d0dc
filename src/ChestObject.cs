using System;
using UnityEngine;

namespace Teeth
{
    // A chest: launched to its spot, opened by touch.
    public class ChestObject : ArenaObject
    {
        public ChestObject(RunController run, Vector2 at)
        {
            throw new NotImplementedException();
        }

        public void Launch(Vector2 from, Vector2 to) => throw new NotImplementedException();
    }
}
