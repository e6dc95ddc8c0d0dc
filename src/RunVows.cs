/*
 * Folds the selected vow configs into read-only multipliers and counters in one constructor pass,
 * then uses them for the run's score and for an enemy's chance to explode after death. Percentage
 * effects multiply, so stacked vows compound; count effects add; the death blast chance and second
 * boss keep the largest value. TryDeathBlast reaches into the run's effects, scheduler, player and
 * weapons.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Teeth
{
    // One run's chosen vows: the multipliers they fold into and the run's score.
    public class RunVows
    {
        public const float HpPerOath = 0.07f;
        /// <summary>
        /// Score weights, e.g. 100 kills, 2 elites, 1 boss and 300 seconds give 100 + 50 + 250 +
        /// 300 = 700, and a Bonus of 0.5 makes it 1050; negative seconds count as 0.
        /// </summary>
        public const float PointsKill = 1f;
        public const float PointsElite = 25f;
        public const float PointsBoss = 250f;
        public const float PointsSecond = 1f;

        public int Oaths { get; }
        public float Bonus { get; }
        public int ExtraElites { get; }
        public int LessHearts { get; }
        public float DeathBlastChance { get; }
        public float SecondBoss { get; }

        public readonly List<VowConfig> vows = new List<VowConfig>();

        // ---- The multipliers the run systems read.
        public float EnemyHp { get; } = 1f;
        public float MawSpeed { get; } = 1f;
        public float EnemySpeed { get; } = 1f;
        public float Light { get; } = 1f;
        public float KillTime { get; } = 1f;
        public float DashCooldown { get; } = 1f;
        public float SpawnRate { get; } = 1f;
        public float BossHp { get; } = 1f;
        public float BossAttackSpeed { get; } = 1f;
        public float ProjectileSpeed { get; } = 1f;
        public float PuddleTime { get; } = 1f;
        public float DeathBlastDelay { get; } = 1f;

        public bool Any => vows.Count > 0;
        /// <summary>
        /// Example: 3 oaths give 1 + 0.07 × 3 = 1.21; a non-negative hpOaths replaces the oath
        /// total in this sum.
        /// </summary>
        public float OathHp => 1f + HpPerOath * (m_HpOaths >= 0 ? m_HpOaths : Oaths);

        private readonly int m_HpOaths = -1;

        // hpOaths < 0 = all selected oaths.
        public RunVows(IEnumerable<VowConfig> selected, int hpOaths = -1)
        {
            m_HpOaths = hpOaths;
            // A null list leaves every multiplier at 1 and every count at 0; null entries below
            // are skipped.
            if (selected == null) return;
            foreach (var c in selected)
            {
                if (c == null) continue;
                vows.Add(c);
                Oaths += c.cost;
                Bonus += c.bonus;
                switch (c.effect)
                {
                    // Stacking compounds: two EnemyHp vows of 0.2 and 0.3 give 1.2 × 1.3 = 1.56.
                    case VowEffect.EnemyHp: EnemyHp *= 1f + c.value; break;
                    case VowEffect.MawSpeed: MawSpeed *= 1f + c.value; break;
                    case VowEffect.EnemySpeed: EnemySpeed *= 1f + c.value; break;
                    // Reducing effects are clamped to 0..1: a value of 0.4 gives 0.6, and any
                    // value of 1 or more gives 0.
                    case VowEffect.Night: Light *= Mathf.Clamp01(1f - c.value); break;
                    case VowEffect.KillTime: KillTime *= Mathf.Clamp01(1f - c.value); break;
                    case VowEffect.DashCooldown: DashCooldown *= 1f + c.value; break;
                    case VowEffect.SpawnRate: SpawnRate *= 1f + c.value; break;
                    case VowEffect.ExtraElites: ExtraElites += Mathf.RoundToInt(c.value); break;
                    case VowEffect.BossFury:
                        BossHp *= 1f + c.value;
                        BossAttackSpeed *= 1f + c.value;
                        break;
                    case VowEffect.RottenGround:
                        ProjectileSpeed *= 1f + c.value;
                        PuddleTime *= 1f + c.value2;
                        break;
                    case VowEffect.LessHearts: LessHearts += Mathf.RoundToInt(c.value); break;
                    case VowEffect.DeathBlast:
                        DeathBlastChance = Mathf.Max(DeathBlastChance, c.value);
                        // The delay comes from the last DeathBlast vow in the list, or 1 when its
                        // value2 is 0 or less, while the chance is the largest seen.
                        DeathBlastDelay = c.value2 > 0f ? c.value2 : 1f;
                        break;
                    case VowEffect.SecondBoss: SecondBoss = Mathf.Max(SecondBoss, c.value); break;
                }
            }
        }

        // The run's number for the board, with the vows' bonus as one multiplier. PointsSecond is
        // what one survived second is worth.
        public int Score(int kills, int elites, int bosses, float seconds) =>
            Mathf.RoundToInt((kills * PointsKill + elites * PointsElite + bosses * PointsBoss
                              + Mathf.Max(0f, seconds) * PointsSecond) * (1f + Bonus));

        public string Ids
        {
            get
            {
                var sb = new StringBuilder();
                // Comma-separated ids in selection order, with no separator before the first;
                // empty when no vows were chosen.
                foreach (var v in vows) { if (sb.Length > 0) sb.Append(','); sb.Append(v.id); }
                return sb.ToString();
            }
        }

        public void TryDeathBlast(RunController run, Enemy e)
        {
            if (DeathBlastChance <= 0f || e.cfg.elite || e.cfg.boss) return;
            // Random.value is compared against the chance, so a chance of 0.25 blasts about a
            // quarter of plain enemies.
            if (UnityEngine.Random.value >= DeathBlastChance) return;
            // The position is copied at death, so the telegraph and the later blast stay where the
            // enemy died.
            Vector2 p = e.pos;
            // Radius is three times the enemy's, at least 1.3: radius 0.3 gives 1.3, radius 0.6
            // gives 1.8.
            float r = Mathf.Max(1.3f, e.radius * 3f);
            run.Fx.TelegraphCircle(p, r, DeathBlastDelay);
            run.Schedule.After(DeathBlastDelay, () =>
            {
                // The callback runs after the delay, so it checks the run is still going before
                // hurting anyone.
                if (run.Ended) return;
                run.Fx.Flash(p, r, Palette.WrathEmber, 0.3f, 22);
                run.Fx.Burst(p, Palette.Wrath, 10, 6f);
                Sfx.Play("explode", 0.5f, 1.15f, 0.02f);
                float reach = r + run.Player.Radius;
                // The player is hit when the centers are closer than the blast radius plus the
                // player's radius.
                if ((run.Player.pos - p).sqrMagnitude < reach * reach) run.Player.Hurt("explosion");
                run.Weapons.HurtMinions(p, r);
            });
        }
    }
}
