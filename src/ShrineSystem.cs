using System;
using UnityEngine;

namespace Teeth
{
    // The shrines of a run: spawning, capture, and the reward choice.
    public class ShrineSystem
    {
        public ShrineConfig Config { get; private set; }
        public ShrineObject Current { get; private set; }
        private readonly RunController m_Run;

        // No shrine rises until they are written (issue 7): no choice slows time.
        public float ChoiceTimeScale => 1f;

        public ShrineSystem(RunController run, ShrineConfig config)
        {
            m_Run = run;
            Config = config;
        }

        public void Tick(float dt, float unscaledDt, float runTime, bool spawn) { }
        public void Apply(ShrineReward reward, Vector2 at) => throw new NotImplementedException();
        public void Cancel() { }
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
