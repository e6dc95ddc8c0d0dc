using System;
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

        public bool RandomBoss => throw new NotImplementedException();

        public EnemyConfig PickBoss(EnemyConfig avoid) { throw new NotImplementedException(); }
        public float BossHpMultiplier(EnemyConfig boss) { throw new NotImplementedException(); }
    }
}
