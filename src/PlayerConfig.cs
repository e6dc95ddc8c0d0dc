/*
 * Holds the hero's base movement, dash, health, hit radius, pickup radius and teeth knockback
 * values as one asset. The tooltips mark dash distance, dash charges, hearts and pickup radius as
 * bases that the altar raises.
 */
using UnityEngine;

namespace Teeth
{
    // Параметры героя.
    [CreateAssetMenu(menuName = "Teeth/Player Config")]
    public class PlayerConfig : ScriptableObject
    {
        public float moveSpeed = 4f;
        [Tooltip("Базовая дальность рывка. Больше — от алтаря")]
        public float dashDistance = 2f;
        public float dashDuration = 0.15f;
        public float dashCooldown = 1.5f;
        [Tooltip("Базовые заряды рывка. Больше — от алтаря")]
        public int dashCharges = 1;
        [Tooltip("Базовое здоровье. Больше — от алтаря")]
        public int hearts = 2;
        /// <summary>
        /// Seconds of immunity after a hit, so two hits inside 0.6 s cost at most one heart.
        /// </summary>
        [Tooltip("Неуязвимость после попадания, с")]
        public float invulnerabilityAfterHit = 0.6f;
        public float radius = 0.3f;
        [Tooltip("Радиус подбора душ и монет с земли. Больше — от алтаря")]
        public float pickupRadius = 1.5f;
        [Tooltip("Отброс к центру при касании зубов")]
        public float teethKnockback = 2f;
        /// <summary>
        /// Time in seconds over which the teeth knockback is applied.
        /// </summary>
        public float teethKnockbackDuration = 0.12f;
    }
}
