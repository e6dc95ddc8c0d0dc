namespace Teeth
{
    /// <summary>Предмет из сундука: попадёт в инвентарь после забега.</summary>
    public class LootItem
    {
        public ItemConfig config;
        public int level;
    }
}
