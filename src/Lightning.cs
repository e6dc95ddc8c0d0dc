using System;

namespace Teeth
{
    // Charge stacks on enemies and the lightning they release.
    public static class Lightning
    {
        public static void Charge(RunController run, WeaponInstance w, Enemy e, int stacks) => throw new NotImplementedException();
    }
}
