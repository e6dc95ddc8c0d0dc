using System;

namespace Teeth
{
    // One-shot sounds.
    public static class Sfx
    {
        public static bool Muted;

        public static void Play(string name, float volume, float pitch, float pitchJitter) => throw new NotImplementedException();
    }

    // The music track, with fades and stingers.
    public static class Music
    {
        public static void Play(string track, float fade, bool restart) => throw new NotImplementedException();
        public static void Stop(float fade) => throw new NotImplementedException();
        public static void Stinger(string name, float volume) => throw new NotImplementedException();
    }

    // Looping ambient sounds, one per channel.
    public static class Ambience
    {
        public static void Loop(string channel, string clip, float volume, float fade) => throw new NotImplementedException();
        public static void StopAll(float fade) => throw new NotImplementedException();
    }
}
