using System;

namespace Teeth
{
    // The boons taken at blood altars, running for the rest of the run.
    public class BloodBoons
    {
        public BloodBoons(RunController run)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt) => throw new NotImplementedException();
    }
}
