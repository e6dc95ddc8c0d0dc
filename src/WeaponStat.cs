namespace Teeth
{
    /// <summary>Итог одного оружия или артефакта за забег.</summary>
    public class WeaponStat
    {
        public string id;
        public string name;
        public int level;
        public bool artifact;
        public float damage;
        public int kills;       // добивания этим предметом
        public int allKills;    // вместе с миньонами и эффектами
        public float seconds;   // сколько секунд было на поле
    }
}
