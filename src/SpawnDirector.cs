using System;

namespace Teeth
{
    // Spawns the waves of a stage from the wave table.
    public class SpawnDirector
    {
        public float StageHp { get; set; }
        public float StageRate { get; set; }
        public float BossTime { get; private set; }

        public SpawnDirector(RunController run, WaveTable waves, float hpMultiplier, float spawnMultiplier, int extraElites)
        {
            throw new NotImplementedException();
        }

        public void Tick(float dt, float stageTime) => throw new NotImplementedException();
        public float HpMultiplier(float stageTime) => throw new NotImplementedException();
        public void EliteOnly(float value) => throw new NotImplementedException();
        public void ResetStage() => throw new NotImplementedException();
        public void SkipTo(float stageTime) => throw new NotImplementedException();
    }
}
