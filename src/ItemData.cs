using System;
using UnityEngine;

namespace Teeth
{
    /// <summary>One owned item: its identity, config, grid placement,
    /// rotation and level.</summary>
    [Serializable]
    public class ItemData
    {
        /// <summary>
        /// Identifies this copy of the item; placements and presets refer back to it by this
        /// number, so two copies with the same id stay distinct.
        /// </summary>
        public int uid;
        public string id;
        /// <summary>
        /// Looked up on every read rather than stored, so only the id is saved and config changes
        /// apply to old saves.
        /// </summary>
        public ItemConfig Config => GameDatabase.I.Item(id);
        public bool onGrid;
        public int x, y, rot;
        public int level = 1;
        /// <summary>
        /// -1 on both axes means no value has been set.
        /// </summary>
        public int sx = -1, sy = -1;
    }
}
