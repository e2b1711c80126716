using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.OpenGl;
using Tao.OpenGl;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs test code on the one thread that owns the SDL window and its GL context, as the
    /// program's main thread does, and sends keys and the mouse to the window through xdotool.
    /// </summary>
    static class Harness
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string GameFolder = Path.Combine(Root, "rpgcomp");

        static BlockingCollection<Action> sWork;
        static List<string> sHeld = new List<string>();

        public static void OnScreen(Action action)
        {
            if (sWork == null)
            {
                sWork = new BlockingCollection<Action>();
                Thread thread = new Thread(() => { foreach (Action work in sWork.GetConsumingEnumerable()) work(); });
                thread.IsBackground = true;
                thread.Start();
            }
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            sWork.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally
                {
                    foreach (string key in sHeld.ToArray()) Up(key);
                    done.Set();
                }
            });
            done.Wait();
            if (error != null) throw new Exception(error.ToString());
        }

        /// <summary>
        /// Opens the GL window in the current folder's data, as a host does before drawing.
        /// </summary>
        public static void Window(string dataFolder, int width, int height)
        {
            Directory.SetCurrentDirectory(dataFolder);
            Video.SetVideoMode(width, height, 32, false, true, false, true, true);
            SurfaceGl.Mode2D = true;
        }

        /// <summary>
        /// Starts the game through its Main; step runs at the start of every tick, before the
        /// game's own, and ends the game by returning false.
        /// </summary>
        public static void Game(Func<int, bool> step)
        {
            Run(GameFolder, rpgcomp.Program.Main, step);
        }

        /// <summary>
        /// Runs a program's Main in a data folder, with step at the start of every tick.
        /// </summary>
        public static void Run(string dataFolder, Action main, Func<int, bool> step)
        {
            OnScreen(() =>
            {
                Directory.SetCurrentDirectory(dataFolder);
                Xdo("mousemove 300 470");
                int tick = 0;
                Events.Tick += (sender, e) => { if (!step(++tick)) Events.QuitApplication(); };
                try { main(); }
                finally
                {
                    foreach (string name in new[] { "Tick", "Quit", "MusicFinished" })
                        typeof(Events).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                }
            });
        }

        /// <summary>
        /// A copy of a data folder in a new temporary folder, for a test that writes files.
        /// </summary>
        public static string CopyOf(string folder)
        {
            string copy = Path.Combine(Path.GetTempPath(), "jalromex-" + Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(folder.Length + 1);
                if (relative.StartsWith("bin") || relative.StartsWith("obj")) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, relative)));
                File.Copy(file, Path.Combine(copy, relative));
            }
            return copy;
        }

        public static void Xdo(string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
            process.WaitForExit();
        }

        public static void Down(string key) { Xdo("keydown " + key); sHeld.Add(key); }
        public static void Up(string key) { Xdo("keyup " + key); sHeld.Remove(key); }

        /// <summary>
        /// The colour at a window pixel, counted from the top-left, in the frame last drawn.
        /// </summary>
        public static Color Pixel(int x, int y)
        {
            byte[] pixel = new byte[4];
            Gl.glReadBuffer(Gl.GL_BACK);
            Gl.glReadPixels(x, Video.Screen.Height - 1 - y, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
            return Color.FromArgb(pixel[0], pixel[1], pixel[2]);
        }

        /// <summary>
        /// Lets SDL take in what xdotool sent, as the event loop does each tick.
        /// </summary>
        public static void Pump()
        {
            for (int i = 0; i < 5; i++) { Thread.Sleep(10); Tao.Sdl.Sdl.SDL_PumpEvents(); }
        }
    }
}
