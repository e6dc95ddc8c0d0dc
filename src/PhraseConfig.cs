/*
 * Stores the end-of-run text: the pools of death phrases for early, middle and late deaths,
 * victory and endless phrases, a final phrase, the two time bounds that split deaths and a letter
 * rate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Фразы смерти и финала
    [CreateAssetMenu(menuName = "Teeth/Phrase Config")]
    public class PhraseConfig : ScriptableObject
    {
        [TextArea]
        public string finalPhrase;

        [Tooltip("Смерть раньше earlySeconds")]
        public List<string> deathEarly = new List<string>();
        [Tooltip("Смерть от earlySeconds до lateSeconds")]
        public List<string> deathMid = new List<string>();
        [Tooltip("Смерть после lateSeconds")]
        public List<string> deathLate = new List<string>();
        [Tooltip("Забег пройден: босс убит")]
        public List<string> victoryPhrases = new List<string>();
        [Tooltip("Бесконечный путь: смерть после первой волны")]
        public List<string> endlessPhrases = new List<string>();

        /// <summary>
        /// Bounds in seconds: by the tooltips, with 20 and 60 a death at 45 s draws from deathMid.
        /// </summary>
        public float earlySeconds = 20f;
        public float lateSeconds = 60f;
        public float lettersPerSecond = 26f;
    }
}
