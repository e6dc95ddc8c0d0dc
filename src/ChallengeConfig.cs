/*
 * An asset pairing one ChallengeRule and its numeric parameter with a difficulty tier and a reward
 * item; Name gives the localised display name.
 */
using UnityEngine;

namespace Teeth
{
    public enum ChallengeRule
    {
        OneLife,
        NoDash,
        Darkness,
        SealedMagic,
        Loner,
        Invasion,
        WanderingMaw,
    }

    // Испытание: правило, порог Гнева и награда.
    [CreateAssetMenu(menuName = "Teeth/Challenge Config")]
    public class ChallengeConfig : ScriptableObject
    {
        public string id;
        public string displayName;
        public ChallengeRule rule;
        [Tooltip("Параметр правила")]
        public float value;
        public DifficultyConfig tier;
        public ItemConfig reward;

        public string Name => Loc.T(displayName);
    }
}
