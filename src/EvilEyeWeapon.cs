namespace Teeth
{
    public class EvilEyeWeapon
    {
        // The mark on an enemy: the damage it took from other sources while marked.
        public class Mark
        {
            public float pool;
        }
    }
}
