using System;

namespace Teeth
{
    // Delayed actions on run time.
    public class Scheduler
    {
        public void After(float seconds, Action action) => throw new NotImplementedException();
        public void Tick(float dt) => throw new NotImplementedException();
    }
}
