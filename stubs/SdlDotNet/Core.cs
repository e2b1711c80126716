// Stand-in for SdlDotNet.Core (SdlDotNet is served by no registry here): the event loop, its
// event arguments and the 3D vector, written from what the game and the engine call. SDL 1.2
// does the work through Debian's Tao.Sdl.
using System;
using Tao.Sdl;
using SdlDotNet.Audio;

namespace SdlDotNet.Core
{
    public class TickEventArgs : EventArgs
    {
        public TickEventArgs(float secondsElapsed) { SecondsElapsed = secondsElapsed; }
        public float SecondsElapsed { get; private set; }
    }

    public class QuitEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Pumps SDL's events and raises Tick about Fps times a second until QuitApplication.
    /// </summary>
    public static class Events
    {
        public static event EventHandler<TickEventArgs> Tick;
        public static event EventHandler<QuitEventArgs> Quit;
        public static event EventHandler<MusicFinishedEventArgs> MusicFinished;

        public static int Fps { get; set; } = 60;

        static bool sQuitting;

        public static void Run()
        {
            sQuitting = false;
            int last = Sdl.SDL_GetTicks();
            while (!sQuitting)
            {
                int start = Sdl.SDL_GetTicks();
                Sdl.SDL_Event sdlEvent;
                // In this stub every SDL event but SDL_QUIT is read and dropped, so no keyboard or
                // mouse handlers ever run; SdlDotNet's Events raises its own events for those.
                while (Sdl.SDL_PollEvent(out sdlEvent) != 0)
                {
                    if (sdlEvent.type == Sdl.SDL_QUIT)
                    {
                        if (Quit != null) Quit(null, new QuitEventArgs());
                        else QuitApplication();
                    }
                }
                if (MusicPlayer.JustFinished() && MusicFinished != null)
                {
                    MusicFinished(null, new MusicFinishedEventArgs());
                }
                if (sQuitting) break;

                if (Tick != null) Tick(null, new TickEventArgs((start - last) / 1000.0f));
                last = start;

                int wait = 1000 / Math.Max(Fps, 1) - (Sdl.SDL_GetTicks() - start);
                if (wait > 0) Sdl.SDL_Delay(wait);
            }
        }

        public static void QuitApplication()
        {
            sQuitting = true;
        }
    }

    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;

        public Vector(int x, int y, int z) : this((float)x, (float)y, (float)z) { }
        public Vector(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float Length { get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public void Normalize()
        {
            float length = Length;
            if (length > 0) { X /= length; Y /= length; Z /= length; }
        }

        public static Vector operator +(Vector a, Vector b) { return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector operator -(Vector a, Vector b) { return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector operator *(Vector a, float s) { return new Vector(a.X * s, a.Y * s, a.Z * s); }
    }
}
