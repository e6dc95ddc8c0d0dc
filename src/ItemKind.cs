using System;

namespace Teeth
{
    // Companion — артефакт: усиливает оружие, которого касается.
    public enum ItemKind { Weapon, Companion }

    public enum WeaponClass { Melee, Ranged, Magic }

    // Стихии предмета: их может быть несколько.
    [Flags]
    public enum ElementTag { None = 0, Fire = 1, Cold = 2, Poison = 4, Lightning = 8 }
}
