using UnityEngine;

namespace Teeth
{
    // Размер арены бездны.
    [CreateAssetMenu(menuName = "Teeth/Arena Config")]
    public class ArenaConfig : ScriptableObject
    {
        public float size;
    }
}
