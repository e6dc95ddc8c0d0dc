/*
 * Holds tuning for the choice altar: the choice mode, when and how far from the center it appears,
 * how it is captured, the slow motion during a key choice and the strength of each effect.
 */
using UnityEngine;

namespace Teeth
{
    // Параметры алтаря выбора: как часто появляется, как его берут, сила эффектов
    [CreateAssetMenu(menuName = "Teeth/Shrine Config")]
    public class ShrineConfig : ScriptableObject
    {
        [Header("Выбор")]
        public ShrineChoiceMode choiceMode;

        [Header("Появление")]
        public float firstSpawnTime = 8f;
        public float interval = 15f;
        /// <summary>
        /// Fractions of a radius, kept between 0 and 1 by Range; the pair describes a ring, so the
        /// min value is meant to stay at or below the max.
        /// </summary>
        [Range(0f, 1f)] public float minRadiusFraction = 0.6f;
        [Range(0f, 1f)] public float maxRadiusFraction = 0.9f;

        [Header("Захват")]
        public float captureRadius = 1.2f;
        public float captureTime = 1f;
        public float sphereDistance = 1.5f;
        public float sphereLifetime = 4f;
        public float sphereRadius = 0.35f;

        // Замедление мира, пока герой делает выбор клавишами
        public float slowMotionScale = 0.2f;
        [Tooltip("Сколько реальных секунд длится выбор клавишами")]
        public float slowMotionChoiceTime = 3f;

        [Header("Эффекты")]
        [Tooltip("Выбор «урон»: прибавка к урону всего оружия до конца забега, выборы складываются (0.2 = +20%)")]
        public float damageBonus = 0.2f; // долей: 0.2 = +20% (выборы алтаря складываются)
        /// <summary>
        /// Flat bonus value, unlike damageBonus, which is a fraction.
        /// </summary>
        public float timeBonus = 3f;
        /// <summary>
        /// Chaos effect: pulse count, the seconds between pulses, and the radius and damage of each
        /// pulse.
        /// </summary>
        public int chaosPulses = 3;
        public float chaosInterval = 1f;
        public float chaosRadius = 4f;
        public float chaosDamage = 40f;
    }
}
