/*
 * Settings for the abyss arena: its side length, how many obstacles there are and their radius
 * range, how many remains, and the clear circle at the centre where a run starts.
 */
using UnityEngine;

namespace Teeth
{
    // Размер арены бездны.
    [CreateAssetMenu(menuName = "Teeth/Arena Config")]
    public class ArenaConfig : ScriptableObject
    {
        public float size;
        [Tooltip("Препятствий на арене")]
        public int obstacles = 14;
        [Tooltip("Радиус препятствия: от x до y")]
        public Vector2 obstacleRadius = new Vector2(0.6f, 1.4f);
        [Tooltip("Останков на арене, если порог платит за них золотом")]
        public int remains = 6;
        [Tooltip("Свободный круг в центре, где начинается забег")]
        public float clearRadius = 4f;
    }
}
