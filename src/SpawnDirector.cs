using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Teeth
{
    // Spawns the waves of a stage from the wave table.
    public class SpawnDirector
    {
        private const int SpotTries = 8;

        private readonly RunController m_Run;
        private readonly WaveTable m_Waves;
        private readonly float m_Hp;
        private readonly float m_Rate;
        private readonly int m_ExtraElites;
        private readonly List<ScheduledSpawn> m_Schedule = new List<ScheduledSpawn>();
        private readonly List<EnemyConfig> m_Elites = new List<EnemyConfig>();
        private float m_Budget;
        private int m_Scheduled;
        private int m_ElitesSent;
        // Above 0, only elites come, at this fraction of the wave rate.
        private float m_EliteOnly;

        public float StageHp { get; set; } = 1f;
        public float StageRate { get; set; } = 1f;
        public float BossTime { get; private set; }

        public SpawnDirector(RunController run, WaveTable waves, float hpMultiplier, float spawnMultiplier, int extraElites)
        {
            m_Run = run;
            m_Waves = waves;
            m_Hp = hpMultiplier;
            m_Rate = spawnMultiplier;
            m_ExtraElites = extraElites;
            BossTime = waves.bossTime;
            m_Schedule.AddRange(waves.scheduled.FindAll(s => s.enemy != null));
            m_Schedule.Sort((a, b) => a.time.CompareTo(b.time));
            foreach (WaveRow row in waves.rows)
            {
                foreach (WeightedEnemy w in row.enemies) { AddElite(w.enemy); }
            }
            foreach (ScheduledSpawn s in m_Schedule) { AddElite(s.enemy); }
            // A table without elites borrows them from the whole bestiary.
            if (m_Elites.Count == 0) { run.Db.enemies.ForEach(AddElite); }
        }

        public void Tick(float dt, float stageTime)
        {
            while (m_Scheduled < m_Schedule.Count && m_Schedule[m_Scheduled].time <= stageTime)
            {
                ScheduledSpawn s = m_Schedule[m_Scheduled++];
                if (Locked(s.enemy)) { continue; }
                for (int i = 0; i < s.count; i++) { Spawn(s.enemy, stageTime); }
            }
            // Extra elites come evenly spread over the stage, before the boss.
            while (m_ElitesSent < m_ExtraElites && stageTime >= EliteTime(m_ElitesSent))
            {
                m_ElitesSent++;
                Spawn(RandomElite(), stageTime);
            }

            WaveRow row = m_Waves.RowAt(stageTime);
            if (row == null) { return; }
            m_Budget += row.spawnsPerSecond * m_Rate * StageRate * (m_EliteOnly > 0f ? m_EliteOnly : 1f) * dt;
            while (m_Budget >= 1f)
            {
                // At the cap the next spawn waits for a free place.
                if (m_Run.Enemies.Count >= m_Waves.maxEnemies) { m_Budget = 1f; return; }
                m_Budget -= 1f;
                Spawn(m_EliteOnly > 0f ? RandomElite() : Pick(row), stageTime);
            }
        }

        public float HpMultiplier(float stageTime)
        {
            WaveRow row = m_Waves.RowAt(stageTime);
            return m_Hp * StageHp * (row != null ? row.hpMultiplier : 1f);
        }

        public void EliteOnly(float value)
        {
            m_EliteOnly = value;
        }

        public void ResetStage()
        {
            m_Budget = 0f;
            m_Scheduled = 0;
            m_ElitesSent = 0;
        }

        // Spawns planned before the given time are dropped, not sent all at once.
        public void SkipTo(float stageTime)
        {
            while (m_Scheduled < m_Schedule.Count && m_Schedule[m_Scheduled].time < stageTime) { m_Scheduled++; }
            while (m_ElitesSent < m_ExtraElites && EliteTime(m_ElitesSent) < stageTime) { m_ElitesSent++; }
        }

        private float EliteTime(int index)
        {
            return BossTime * (index + 1) / (m_ExtraElites + 1);
        }

        private void AddElite(EnemyConfig cfg)
        {
            if (cfg != null && cfg.elite && !cfg.boss && !Locked(cfg) && !m_Elites.Contains(cfg)) { m_Elites.Add(cfg); }
        }

        private EnemyConfig RandomElite()
        {
            return m_Elites.Count > 0 ? m_Elites[Random.Range(0, m_Elites.Count)] : null;
        }

        // The pixie and the chest runner join the waves only once an offering has opened them.
        private static bool Locked(EnemyConfig cfg)
        {
            return (cfg.id == OfferingUnlock.Pixie || cfg.id == OfferingUnlock.ChestRunner) && !Profile.OfferingUnlocked(cfg.id);
        }

        // A weighted pick from the row, skipping the locked and those at their own cap.
        private EnemyConfig Pick(WaveRow row)
        {
            float total = 0f;
            foreach (WeightedEnemy w in row.enemies)
            {
                if (Allowed(w)) { total += w.weight; }
            }
            float roll = Random.value * total;
            EnemyConfig last = null;
            foreach (WeightedEnemy w in row.enemies)
            {
                if (!Allowed(w)) { continue; }
                last = w.enemy;
                roll -= w.weight;
                if (roll < 0f) { break; }
            }
            return last;
        }

        private bool Allowed(WeightedEnemy w)
        {
            EnemyConfig cfg = w.enemy;
            if (cfg == null || w.weight <= 0f || Locked(cfg)) { return false; }
            if (cfg.maxAlive <= 0) { return true; }
            int alive = 0;
            foreach (Enemy e in m_Run.Enemies.Active)
            {
                if (e.alive && e.cfg == cfg) { alive++; }
            }
            return alive < cfg.maxAlive;
        }

        // Just outside the ring, at R + spawnRingOffset from its centre, on free ground inside
        // the arena when one of a few tries finds it.
        private void Spawn(EnemyConfig cfg, float stageTime)
        {
            if (cfg == null) { return; }
            VortexSystem v = m_Run.Vortex;
            float distance = v.Radius + m_Waves.spawnRingOffset;
            Vector2 at = v.C;
            for (int i = 0; i < SpotTries; i++)
            {
                Vector2 spot = v.C + Geo.Dir(Random.Range(0f, 360f)) * distance;
                at = m_Run.Arena.ClampInside(spot, cfg.radius);
                if ((at - spot).sqrMagnitude < 0.0001f && (cfg.flying || !m_Run.Arena.Blocked(at, cfg.radius))) { break; }
            }
            m_Run.Enemies.Spawn(cfg, at, HpMultiplier(stageTime));
        }
    }
}
