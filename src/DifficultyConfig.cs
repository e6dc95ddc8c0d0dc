/*
 * A difficulty tier asset: the vow count it applies from, its waves and enemy multipliers, its
 * boss choice and its rewards. PickBoss returns the fixed boss when the list is empty; otherwise
 * it returns a random entry other than the one to avoid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Порог Гнева Пасти: волны, множители, босс, награды.
    [CreateAssetMenu(menuName = "Teeth/Difficulty Config")]
    public class DifficultyConfig : ScriptableObject
    {
        public string id;
        [Tooltip("С какого числа клятв действует порог")]
        public int wrathFrom;
        [Tooltip("Последний порог: в конце выходит сама Пасть")]
        public bool isFinal;

        [Header("Враги")]
        public WaveTable waves;
        public float hpMultiplier = 1f;
        public float spawnMultiplier = 1f;
        public EnemyConfig boss;
        [Tooltip("Боссы на выбор: каждый забег случайный из них, не тот же, что в прошлый раз. Пусто — всегда boss")]
        public List<EnemyConfig> bosses = new List<EnemyConfig>();
        [Tooltip("Здоровье босса порога: собственное здоровье босса не учитывается")]
        public float bossHp = 2500f;

        [Header("Награды")]
        public float killRewardMultiplier = 1f;
        public float soulMultiplier = 1f;
        public float goldMultiplier = 1f;
        public int bossGold;
        public int bossGreatSouls;
        [Tooltip("Золото останков: от x до y")]
        public Vector2Int remainsGold;
        public int chestMinLevel = 1;
        public List<ItemConfig> chestPool = new List<ItemConfig>();

        public bool RandomBoss => bosses.Count > 0;

        public EnemyConfig PickBoss(EnemyConfig avoid)
        {
            if (!RandomBoss) return boss;
            var pool = bosses.FindAll(b => b != avoid);
            // If every entry is the avoided boss, such as a one-boss list, the whole list is used
            // and that boss repeats.
            if (pool.Count == 0) pool = bosses;
            return pool[Random.Range(0, pool.Count)];
        }

        // Scales the boss to the tier's boss health, as the endless path does.
        public float BossHpMultiplier(EnemyConfig boss) => bossHp / Mathf.Max(1f, boss.hp);
    }
}
