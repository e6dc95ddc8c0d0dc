using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // One-shot sounds from Resources/Sfx, played in turn by a ring of voices at the effects volume.
    // A missing sound is a blank placeholder clip of that name.
    public static class Sfx
    {
        public static bool Muted;

        private const int Voices = 16;
        private static AudioSource[] s_Voices;
        private static int s_Next;
        private static readonly Dictionary<string, AudioClip> s_Blank = new Dictionary<string, AudioClip>();

        public static void Play(string name, float volume, float pitch, float pitchJitter)
        {
            if (Muted) { return; }
            // The voices go with the scene that held them.
            if (s_Voices == null || s_Voices[0] == null)
            {
                var go = new GameObject("Sfx");
                s_Voices = new AudioSource[Voices];
                for (int i = 0; i < Voices; i++) { s_Voices[i] = go.AddComponent<AudioSource>(); }
            }
            AudioSource voice = s_Voices[s_Next];
            s_Next = (s_Next + 1) % Voices;
            voice.clip = Clip("Sfx/", name);
            voice.volume = volume * AudioMix.Effects * AudioMix.Master;
            voice.pitch = pitch * (1f + Random.Range(-pitchJitter, pitchJitter));
            voice.loop = false;
            voice.Play();
        }

        internal static AudioClip Clip(string folder, string name)
        {
            AudioClip clip = Resources.Load<AudioClip>(folder + name);
            if (clip != null) { return clip; }
            if (!s_Blank.TryGetValue(name, out clip)) { s_Blank[name] = clip = AudioClip.Create(name, 1, 1, 44100, false); }
            return clip;
        }

        // A looping source on its own object, eased by a fade.
        internal static AudioFade Loop(string name, bool music)
        {
            var go = new GameObject(name);
            AudioFade fade = go.AddComponent<AudioFade>();
            fade.source = go.AddComponent<AudioSource>();
            fade.source.loop = true;
            fade.music = music;
            return fade;
        }
    }

    // Eases a looping source's level toward a target over unscaled time; its volume follows the
    // mix every frame and it stops once faded out.
    internal class AudioFade : MonoBehaviour
    {
        public AudioSource source;
        public bool music;
        public float level;
        public float target;
        private float m_Speed;

        // Starts the clip from silence.
        public void Begin(AudioClip clip)
        {
            source.clip = clip;
            source.Play();
            level = 0f;
        }

        public void To(float value, float fade)
        {
            target = value;
            if (fade <= 0f) { level = value; }
            m_Speed = fade > 0f ? Mathf.Abs(target - level) / fade : 0f;
            Apply(0f);
        }

        private void Update() => Apply(Time.unscaledDeltaTime);

        private void Apply(float dt)
        {
            level = Mathf.MoveTowards(level, target, m_Speed * dt);
            source.volume = level * (music ? AudioMix.Music : AudioMix.Effects) * AudioMix.Master;
            if (level <= 0f && target <= 0f && source.isPlaying) { source.Stop(); }
        }
    }

    // The music track from Resources/Music, crossfading between two decks, with one-shot stingers.
    public static class Music
    {
        private static AudioFade[] s_Decks;
        private static int s_Deck;
        private static AudioSource s_Stinger;
        private static string s_Track;

        public static void Play(string track, float fade, bool restart)
        {
            Decks();
            AudioFade current = s_Decks[s_Deck];
            // The same track keeps playing unless a restart is asked for.
            if (!restart && track == s_Track && current.target > 0f && current.source.isPlaying) { return; }
            current.To(0f, fade);
            s_Deck = 1 - s_Deck;
            AudioFade next = s_Decks[s_Deck];
            next.Begin(Sfx.Clip("Music/", track));
            next.To(1f, fade);
            s_Track = track;
        }

        public static void Stop(float fade)
        {
            Decks();
            foreach (AudioFade deck in s_Decks) { deck.To(0f, fade); }
            s_Track = null;
        }

        public static void Stinger(string name, float volume)
        {
            Decks();
            s_Stinger.clip = Sfx.Clip("Music/", name);
            s_Stinger.volume = volume * AudioMix.Music * AudioMix.Master;
            s_Stinger.loop = false;
            s_Stinger.Play();
        }

        private static void Decks()
        {
            if (s_Decks != null && s_Decks[0] != null) { return; }
            s_Decks = new[] { Sfx.Loop("Music A", true), Sfx.Loop("Music B", true) };
            s_Stinger = s_Decks[0].gameObject.AddComponent<AudioSource>();
            s_Track = null;
        }
    }

    // Looping ambient sounds from Resources/Ambience, one per channel, at the effects volume.
    public static class Ambience
    {
        private static readonly Dictionary<string, AudioFade> s_Channels = new Dictionary<string, AudioFade>();

        // A null clip keeps the channel's sound and only moves its volume.
        public static void Loop(string channel, string clip, float volume, float fade)
        {
            AudioFade ch;
            if (!s_Channels.TryGetValue(channel, out ch) || ch == null)
            {
                if (clip == null) { return; }
                s_Channels[channel] = ch = Sfx.Loop("Ambience " + channel, false);
            }
            if (clip != null && (!ch.source.isPlaying || ch.source.clip.name != clip)) { ch.Begin(Sfx.Clip("Ambience/", clip)); }
            ch.To(volume, fade);
        }

        public static void StopAll(float fade)
        {
            foreach (AudioFade ch in s_Channels.Values)
            {
                if (ch != null) { ch.To(0f, fade); }
            }
        }
    }
}
