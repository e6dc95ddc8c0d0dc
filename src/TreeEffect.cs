namespace Teeth
{
    // Узлы Гробницы пасти.
    public enum TreeEffect
    {
        SpitChest,
        GenerousMaw,
        RichRemains,
        HeartsInFlesh,
        ShrineSilhouette,
        BossGreatSouls,
        SoulGain,
        GoldGain,
        ArchetypeXp,
        ArchetypePower,
        ArchetypeCellDiscount,
        BloodAltars,
    }

    public enum TreeBranch { Progression, Survival, Arrangement, Archetypes }

    // Где дар подношений открывает своё: в забеге или в хабе.
    public enum OfferingPlace { Run, Hub }
}
