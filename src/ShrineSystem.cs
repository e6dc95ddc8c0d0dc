using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // The shrines of a run: spawning, capture, and the reward choice.
    public class ShrineSystem
    {
        // A charmed worshipper praying at the shrine doubles the capture speed.
        private const float HelpFactor = 2f;

        public ShrineConfig Config { get; private set; }
        public ShrineObject Current { get; private set; }
        private readonly RunController m_Run;
        private IShrineChoice m_Choice;
        private float m_Next;

        public float ChoiceTimeScale => m_Choice != null ? m_Choice.TimeScale : 1f;

        public ShrineSystem(RunController run, ShrineConfig config)
        {
            m_Run = run;
            Config = config;
            m_Next = config.firstSpawnTime;
        }

        public void Tick(float dt, float unscaledDt, float runTime, bool spawn)
        {
            if (m_Choice != null)
            {
                if (m_Choice.Tick(dt, unscaledDt)) { EndChoice(); }
                // While the spheres stand, the HUD shows each one's hint beside it.
                else if (m_Choice is SphereChoice spheres) { m_Run.Hud.ShowHints(spheres.Hints()); }
                return;
            }
            // A new shrine takes the place of the last one, captured or not.
            if (spawn && runTime >= m_Next)
            {
                m_Next += Config.interval;
                Spawn();
            }
            ShrineObject s = Current;
            if (s == null || !s.alive || s.captured || s.Blocked(m_Run)) { return; }
            float reach = Config.captureRadius;
            if ((m_Run.Player.pos - s.pos).sqrMagnitude > reach * reach) { return; }
            s.progress += dt / Mathf.Max(0.01f, Config.captureTime) * (s.Helped(m_Run) ? HelpFactor : 1f);
            s.ShowProgress(Mathf.Clamp01(s.progress));
            if (s.progress < 1f) { return; }
            s.captured = true;
            m_Run.Fx.Ring(s.pos, 0.3f, reach * 1.5f, Palette.PaleGold, 0.5f, 16);
            Sfx.Play("capture", 0.6f, 1f, 0.02f);
            m_Choice = Config.choiceMode == ShrineChoiceMode.SlowMotion ? new SlowMotionChoice() : (IShrineChoice)new SphereChoice();
            m_Choice.Begin(m_Run, this, s.pos);
        }

        private void Spawn()
        {
            RemoveShrine();
            VortexSystem v = m_Run.Vortex;
            Vector2 at = v.C;
            // Up to 30 tries for a spot in the ring band that no obstacle covers.
            for (int i = 0; i < 30; i++)
            {
                float d = v.Radius * Random.Range(Config.minRadiusFraction, Config.maxRadiusFraction);
                at = m_Run.Arena.ClampInside(v.C + Geo.Dir(Random.Range(0f, 360f)) * d, Config.captureRadius);
                if (!m_Run.Arena.Blocked(at, 0.5f)) { break; }
            }
            Current = new ShrineObject(m_Run, at, Config.captureRadius);
            m_Run.AddObject(Current);
            m_Run.Fx.Ring(at, 0.2f, Config.captureRadius * 2f, Palette.Shrine, 0.6f, 16);
            SaveData save = Profile.Data;
            if (!save.shrineTaught && !save.tutorialOff)
            {
                save.shrineTaught = true;
                m_Run.Hud.ShrineHint.Show();
            }
        }

        public void Apply(ShrineReward reward, Vector2 at)
        {
            ShrineConfig cfg = Config;
            switch (reward)
            {
                case ShrineReward.Damage:
                    m_Run.Weapons.shrineDamage += cfg.damageBonus;
                    m_Run.Hud.Toast(Loc.F("Урон оружия +{0:0}%", cfg.damageBonus * 100f));
                    break;
                case ShrineReward.Time:
                    m_Run.Vortex.AddTime(cfg.timeBonus);
                    m_Run.Hud.Toast(Loc.F("Время +{0:0} с", cfg.timeBonus));
                    break;
                default:
                    for (int i = 0; i < cfg.chaosPulses; i++) { m_Run.Schedule.After(i * cfg.chaosInterval, ChaosPulse); }
                    break;
            }
            m_Run.Loot.shrineBonuses++;
            m_Run.Fx.Flash(at, 1.2f, Palette.PaleGold, 0.3f, 16);
            Sfx.Play("upgrade", 0.6f, 1.2f, 0.02f);
        }

        // One wave of chaos from the hero; it stops once the run has left play.
        private void ChaosPulse()
        {
            if (m_Run.Ended) { return; }
            Vector2 at = m_Run.Player.pos;
            m_Run.Fx.Ring(at, 0.3f, Config.chaosRadius, Palette.Wrath, 0.35f, 16);
            Sfx.Play("explode", 0.5f, 1.3f, 0.05f);
            // Query's list is shared, so the hits go through a copy: a kill may query again.
            foreach (Enemy e in new List<Enemy>(m_Run.Enemies.Query(at, Config.chaosRadius)))
            {
                m_Run.Enemies.Damage(e, new DamageInfo { amount = Config.chaosDamage, source = -1, from = at });
            }
        }

        public void Cancel()
        {
            EndChoice();
            RemoveShrine();
        }

        private void EndChoice()
        {
            IShrineChoice choice = m_Choice;
            m_Choice = null;
            choice?.End();
            m_Run.Hud.ShowHints(null);
        }

        private void RemoveShrine()
        {
            if (Current != null && Current.alive) { Current.Despawn(m_Run); }
            Current = null;
        }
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
