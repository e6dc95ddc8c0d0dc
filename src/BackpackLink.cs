using UnityEngine;

namespace Teeth
{
    /// <summary>Связь артефакта (или отражения в зеркале) с оружием, которого он касается.</summary>
    public class BackpackLink
    {
        public ItemData companion;
        public ItemData weapon;
        public Vector2Int companionCell;
        public Vector2Int weaponCell;
        public ItemData mirror;   // зеркало, если связь отражённая
        public ItemData via;      // мост, через который идёт связь
        public bool aware;
    }

    /// <summary>Отражение артефакта в зеркале.</summary>
    public class BackpackPhantom
    {
        public ItemData mirror;
        public ItemData source;
        public Vector2Int mirrorCell;
        public Vector2Int sourceCell;
        public bool forbidden;
        public ItemData item;     // копия за зеркалом; null, если места нет

        public bool HasRoom => item != null;
    }
}
