/*
 * Holds the endless-path tuning as an asset that takes waves, health multipliers, rewards and
 * chest pool from one base difficulty and scales them by stage. Stage numbers start at 0, so stage
 * 0 returns the unscaled values. The four methods at the end turn a stage number into boss health,
 * an enemy health multiplier, a spawn rate multiplier and a blood altar kill threshold. The boss
 * fields describe the boss choice for each stage, and the last two fields give the per-boss
 * reward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Бесконечный путь: рост сложности по этапам поверх выбранного порога Гнева.
    [CreateAssetMenu(menuName = "Teeth/Endless Config")]
    public class EndlessConfig : ScriptableObject
    {
        [Tooltip("Порог Гнева (бывшая сложность), чьи волны, множители здоровья, награды и пул сундуков берёт бесконечный путь")]
        public DifficultyConfig baseDifficulty;

        [Header("Рост по этапам (этап — один босс)")]
        [Tooltip("Здоровье врагов на этапе: × это значение в степени номера этапа (0 — первый)")]
        public float enemyHpGrowth = 2.0f;
        [Tooltip("Частота появления врагов на этапе: × это значение в степени номера этапа")]
        public float spawnGrowth = 1.05f;
        [Tooltip("Здоровье первого босса. У всех боссов пути оно общее, их собственное здоровье не учитывается")]
        public float bossHp = 8000f;
        [Tooltip("Здоровье босса на этапе: × это значение в степени номера этапа")]
        public float bossHpGrowth = 1.25f;

        [Tooltip("Главный босс (Пасть): выходит каждым finalEvery-м этапом — им кончается каждый круг")]
        public EnemyConfig finalBoss;
        [Tooltip("Боссы пути: каждый этап — случайный из них, за круг без повторов")]
        public List<EnemyConfig> bosses = new List<EnemyConfig>();
        [Min(0)]
        public int finalEvery = 4;

        [Tooltip("Кровавые алтари: после каждого босса иссякшие оживают, порог убийств на этапе — BloodAltarObject.KillsToFill × (1 + это × номер этапа): 12, 18, 24… — но не больше altarKillsMax")]
        public float altarKillsGrowth = 0.5f;
        [Tooltip("Предел порога кровавого алтаря: дальше не растёт, иначе на поздних этапах алтарь не зарядить")]
        public float altarKillsMax = 50f;

        [Header("Награда за босса")]
        public int greatSoulsPerBoss = 4;
        public int goldPerBoss = 100;

        /// <summary>
        /// Grows geometrically from bossHp: with the defaults, stage 0 gives 8000, stage 1 gives
        /// 10000 and stage 2 gives 12500. The stage is not clamped here as it is in AltarKills.
        /// </summary>
        public float BossHp(int stage) { return bossHp * Mathf.Pow(bossHpGrowth, stage); }
        /// <summary>
        /// Returns a multiplier, not an absolute health value: at 2.0 it gives 1, 2, 4, 8 for
        /// stages 0 to 3.
        /// </summary>
        public float EnemyHp(int stage) { return Mathf.Pow(enemyHpGrowth, stage); }
        /// <summary>
        /// Also a multiplier: with 1.05, stage 2 gives about 1.1025.
        /// </summary>
        public float SpawnRate(int stage) { return Mathf.Pow(spawnGrowth, stage); }
        /// <summary>
        /// Grows linearly and is then capped, with negative stages treated as 0. With a fill of 12,
        /// stage 6 gives 12 × 4 = 48, and stage 7 would give 54 but is cut to altarKillsMax = 50.
        /// </summary>
        public float AltarKills(int stage) { return Mathf.Min(altarKillsMax, BloodAltarObject.KillsToFill * (1f + altarKillsGrowth * Mathf.Max(0, stage))); }
    }
}
