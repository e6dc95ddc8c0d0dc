namespace Teeth
{
    // The shadow double; while one exists, new sprites and particles are dimmed.
    public class Shadow
    {
        public static Shadow Current;
    }
}
