// Stand-in for SdlDotNet.Audio (SdlDotNet is served by no registry here): sound effects and
// music, written from what the game and the engine call. SDL_mixer does the work through
// Debian's Tao.Sdl; with no sound card, set SDL_AUDIODRIVER=dummy.
using System;
using Tao.Sdl;
using SdlDotNet.Core;

namespace SdlDotNet.Audio
{
    public static class Mixer
    {
        static bool sOpen;

        internal static void Open()
        {
            if (sOpen) return;
            if (Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_AUDIO) != 0 ||
                SdlMixer.Mix_OpenAudio(SdlMixer.MIX_DEFAULT_FREQUENCY, (short)SdlMixer.MIX_DEFAULT_FORMAT, 2, 1024) != 0)
                throw new InvalidOperationException("No audio: " + Sdl.SDL_GetError());
            sOpen = true;
        }

        public static int ChannelsAllocated
        {
            set { Open(); SdlMixer.Mix_AllocateChannels(value); }
        }
    }

    public class Channel
    {
        internal Channel() { }
    }

    public class Sound
    {
        IntPtr mChunk;

        public Sound(string filename)
        {
            Mixer.Open();
            mChunk = SdlMixer.Mix_LoadWAV(filename);
            if (mChunk == IntPtr.Zero)
                throw new System.IO.FileNotFoundException(SdlMixer.Mix_GetError(), filename);
        }

        public Channel Play()
        {
            SdlMixer.Mix_PlayChannel(-1, mChunk, 0);
            return new Channel();
        }

        public int Volume
        {
            set { SdlMixer.Mix_VolumeChunk(mChunk, value); }
        }
    }

    public class Music
    {
        IntPtr mMusic;

        public Music(string filename)
        {
            Mixer.Open();
            mMusic = SdlMixer.Mix_LoadMUS(filename);
            if (mMusic == IntPtr.Zero)
                throw new System.IO.FileNotFoundException(SdlMixer.Mix_GetError(), filename);
        }

        public void Play(int numberOfTimes)
        {
            SdlMixer.Mix_PlayMusic(mMusic, numberOfTimes);
            MusicPlayer.sPlaying = true;
        }
    }

    public class MusicFinishedEventArgs : EventArgs
    {
    }

    public static class MusicPlayer
    {
        static bool sWatching;
        internal static bool sPlaying;

        /// <summary>
        /// From now on Events raises MusicFinished when a piece of music ends. Events asks
        /// SDL_mixer each loop instead of taking its hook, whose call from the audio thread would
        /// hold the runtime open at exit.
        /// </summary>
        public static void EnableMusicFinishedCallback()
        {
            Mixer.Open();
            sWatching = true;
        }

        internal static bool JustFinished()
        {
            if (!sWatching || !sPlaying || SdlMixer.Mix_PlayingMusic() != 0) return false;
            sPlaying = false;
            return true;
        }
    }
}
