using System;

namespace Teeth
{
    // A blood altar: kills near it fill it, then it offers three boons.
    public class BloodAltarObject : ArenaObject
    {
        public void OnKill(RunController run, Enemy e) => throw new NotImplementedException();
        public bool Renew(RunController run, float kills) => throw new NotImplementedException();
    }
}
