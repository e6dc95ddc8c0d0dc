using UnityEngine;

namespace Teeth
{
    public sealed partial class SpritePool
    {
        // One copy of the unlit or lit base material per variant, made on first use and tinted
        // with the effects opacity once it has been set.
        private static Material FxMaterial(bool unlit)
        {
            ref var m = ref unlit ? ref s_FxUnlit : ref s_FxLit;
            if (m == null)
            {
                m = new Material(unlit ? FxMaterials.Unlit : s_Default);
                if (s_FxOpacity >= 0f) m.color = new Color(1f, 1f, 1f, s_FxOpacity);
            }
            return m;
        }
    }
}
