namespace Teeth
{
    // Громкости из настроек: общая, музыки и эффектов.
    public static class AudioMix
    {
        public static float Master { get; set; } = 1f;
        public static float Music { get; set; } = 1f;
        public static float Effects { get; set; } = 1f;
    }
}
