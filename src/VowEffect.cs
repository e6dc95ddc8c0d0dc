/*
 * Names the vow effects as enum values; their order fixes each one's underlying integer value.
 */
namespace Teeth
{
    public enum VowEffect
    {
        EnemyHp,
        MawSpeed,
        EnemySpeed,
        Night,
        KillTime,
        DashCooldown,
        SpawnRate,
        ExtraElites,
        BossFury,
        RottenGround,
        LessHearts,
        DeathBlast,
        SecondBoss,
    }
}
