namespace Teeth
{
    // Remains: broken by touch, they give gold.
    public class RemainsObject : ArenaObject
    {
    }
}
