using System;
using UnityEngine;

namespace Teeth
{
    // The shrines of a run: spawning, capture, and the reward choice.
    public class ShrineSystem
    {
        public ShrineConfig Config { get; private set; }
        public ShrineObject Current { get; private set; }
        public float ChoiceTimeScale => throw new NotImplementedException();

        public ShrineSystem(RunController run, ShrineConfig config)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt, float unscaledDt, float runTime, bool spawn) => throw new NotImplementedException();
        public void Apply(ShrineReward reward, Vector2 at) => throw new NotImplementedException();
        public void Cancel() => throw new NotImplementedException();
    }

    // A way of choosing the shrine's reward.
    public interface IShrineChoice
    {
        float TimeScale { get; }
        void Begin(RunController run, ShrineSystem shrines, Vector2 at);
        bool Tick(float dt, float unscaledDt); // true when the choice is over
        void End();
    }
}
