namespace Teeth
{
    public enum ShrineReward { Damage, Time, Chaos }

    // Как берут награду храма: сферами (SphereChoice) или клавишами в замедлении (SlowMotionChoice).
    public enum ShrineChoiceMode { Spheres, SlowMotion }
}
