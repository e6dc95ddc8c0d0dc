/*
 * The four body outlines an enemy config picks from in Foe.
 */
namespace Teeth
{
    public enum EnemyShape { Circle, Square, Triangle, Diamond }
}
