namespace Teeth
{
    // Громкости из настроек: общая, музыки и эффектов; сначала — сохранённые.
    public static class AudioMix
    {
        public static float Master { get; set; } = GameSettings.Volume;
        public static float Music { get; set; } = GameSettings.MusicVolume;
        public static float Effects { get; set; } = GameSettings.EffectsVolume;
    }
}
