/*
 * Stores player options in Unity's PlayerPrefs under fixed keys; each property reads its stored
 * value with a built-in default and writes it back on set. The volume and effects-opacity setters
 * clamp first, then push the value to AudioMix or SpritePool so it applies at once. The
 * leaderboard preview setter raises LeaderboardPreviewChanged. Three settings are cached in static
 * fields that start at -1, meaning not yet loaded. Only Save and EnableLeaderboardPreviewOnce call
 * PlayerPrefs.Save.
 */
using UnityEngine;

namespace Teeth
{
    public static class GameSettings
    {
        const string VolumeKey = "teeth_volume", LanguageKey = "teeth_language";
        // Per-channel mix (0..1): Music for the loop, Effects for SFX.
        const string MusicKey = "teeth_music", EffectsKey = "teeth_effects";
        // Effects opacity (0.2..1) — how strongly unit art and effects
        // read against the floor.
        const string EffectsOpacityKey = "teeth_fx_opacity";
        // The void backdrop (default on); off returns to the original floor.
        const string VoidBackgroundKey = "teeth_void_bg";
        // Leaderboard preview (default off).
        const string LeaderboardPreviewKey = "teeth_board_preview";
        // Floating damage numbers (default on).
        const string DamageNumbersKey = "teeth_damage_numbers";

        public static float Volume
        {
            get { return PlayerPrefs.GetFloat(VolumeKey, 0.6f); }
            // Clamping happens before storing, so 1.5 is saved and sent to the mixer as 1, and the
            // persisted and live values always match.
            set { value = Mathf.Clamp01(value); PlayerPrefs.SetFloat(VolumeKey, value); AudioMix.Master = value; }
        }

        public static float MusicVolume
        {
            get { return PlayerPrefs.GetFloat(MusicKey, 0.7f); }
            set { value = Mathf.Clamp01(value); PlayerPrefs.SetFloat(MusicKey, value); AudioMix.Music = value; }
        }

        public static float EffectsVolume
        {
            get { return PlayerPrefs.GetFloat(EffectsKey, 0.8f); }
            set { value = Mathf.Clamp01(value); PlayerPrefs.SetFloat(EffectsKey, value); AudioMix.Effects = value; }
        }

        public static bool Fullscreen
        {
            // Fullscreen has no PlayerPrefs key; it reads and writes Screen.fullScreen directly.
            get { return Screen.fullScreen; }
            set { Screen.fullScreen = value; }
        }

        public static bool DamageNumbers
        {
            // The -1 sentinel causes one PlayerPrefs read; later reads return the cache, and the
            // setter updates the cache and the store together.
            get { if (s_DamageNumbers < 0) s_DamageNumbers = PlayerPrefs.GetInt(DamageNumbersKey, 1); return s_DamageNumbers == 1; }
            set { s_DamageNumbers = value ? 1 : 0; PlayerPrefs.SetInt(DamageNumbersKey, s_DamageNumbers); }
        }

        public static bool LeaderboardPreview
        {
            get { return PlayerPrefs.GetInt(LeaderboardPreviewKey, 0) == 1; }
            set { PlayerPrefs.SetInt(LeaderboardPreviewKey, value ? 1 : 0); LeaderboardPreviewChanged?.Invoke(); }
        }

        public static event System.Action LeaderboardPreviewChanged;
        /// <summary>Turns the preview on — once; a player who has set it (either way) is never overridden.</summary>
        public static void EnableLeaderboardPreviewOnce()
        {
            // Any stored value blocks this, including 0 from a player who turned the preview off.
            if (PlayerPrefs.HasKey(LeaderboardPreviewKey)) return;
            LeaderboardPreview = true;
            PlayerPrefs.Save();
        }

        public static float EffectsOpacity
        {
            // The negated test also treats a NaN cache as unloaded and reloads it.
            get { if (!(s_EffectsOpacity >= 0f)) s_EffectsOpacity = PlayerPrefs.GetFloat(EffectsOpacityKey, 1f); return s_EffectsOpacity; }
            set
            {
                // A value of 0.1 becomes 0.2, so effects never fade out completely.
                s_EffectsOpacity = Mathf.Clamp(value, 0.2f, 1f);
                PlayerPrefs.SetFloat(EffectsOpacityKey, s_EffectsOpacity);
                SpritePool.SetEffectsOpacity(s_EffectsOpacity);
            }
        }

        public static bool VoidBackground
        {
            get { if (s_VoidBackground < 0) s_VoidBackground = PlayerPrefs.GetInt(VoidBackgroundKey, 1); return s_VoidBackground == 1; }
            set { s_VoidBackground = value ? 1 : 0; PlayerPrefs.SetInt(VoidBackgroundKey, s_VoidBackground); }
        }

        // The player's chosen language; defaults to the system's.
        public static string Language
        {
            // The system language is used only while no language has been stored.
            get { return PlayerPrefs.HasKey(LanguageKey) ? PlayerPrefs.GetString(LanguageKey) : Loc.SystemLanguage(); }
            set { PlayerPrefs.SetString(LanguageKey, value); }
        }

        public static void Save() { PlayerPrefs.Save(); }

        /// <summary>
        /// The -1 sentinel cannot clash with real values, which are 0 or 1 for the flags and 0.2 to
        /// 1 for opacity.
        /// </summary>
        static float s_EffectsOpacity = -1f;
        static int s_VoidBackground = -1;
        static int s_DamageNumbers = -1;
    }
}
