using UnityEngine;

namespace Teeth
{
    public class ItemShapeElement
    {
        /// <summary>
        /// Level is clamped to 1–6, so 0 reads "I" and 9 reads "VI".
        /// </summary>
        private static readonly string[] k_Levels = { "I", "II", "III", "IV", "V", "VI" };

        /// <summary>Уровень предмета римской цифрой (I–VI).</summary>
        public static string LevelText(int level) { return k_Levels[Mathf.Clamp(level, 1, k_Levels.Length) - 1]; }
    }
}
