/*
 * Drives the animation editor in a real window on a throwaway data folder and checks it two ways:
 * by the colour of one pixel inside the enlarged frame, and by the XML the editor writes on F2.
 * Open builds the folder, loads the editor and clicks the file in its dialog; Press spends two
 * ticks per key; Saved saves and reads back one element.
 */
using System.Drawing;
using System.IO;
using System.Xml;
using Jalromex.Animationery;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Editors;
using SdlDotNet.Graphics;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the animation editor as the game does after F1, on a data folder holding one
    /// animation whose three frames are the floor, wall and shrine tiles of the game's tile sheet.
    /// </summary>
    public class AnimationEditorTests
    {
        /// <summary>
        /// Tile colours in frame order, as the stepping test confirms: frame 0 shows Floor, frame 1
        /// Wall, frame 2 Shrine.
        /// </summary>
        static readonly Color Floor = Color.FromArgb(0x50, 0x48, 0x40), Wall = Color.FromArgb(0x80, 0x80, 0x80), Shrine = Color.FromArgb(0xe0, 0xc0, 0x40);
        string mFolder;
        string mFile;
        AnimationEditor mEditor;

        void Open(string name = "test")
        {
            // A new random folder per call, so one test's saves never reach another's file.
            mFolder = Path.Combine(Path.GetTempPath(), "animeditor-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(mFolder, "resources/animations"));
            foreach (string file in new[] { "fonts/debugfont.fnt", "fonts/debugfont.png", "bitmaps/gfx.png", "bitmaps/ui/barwindow.png", "bitmaps/ui/scrollbar.png" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mFolder, "resources", file)));
                File.Copy(Path.Combine(Harness.GameFolder, "resources", file), Path.Combine(mFolder, "resources", file));
            }
            mFile = Path.Combine(mFolder, "resources/animations/" + name + ".xml");
            // Each frame: {0} and {1} fill tx and ty; a 24x24 tile, handle (-12, 0), 100 ms, rect0
            // at (2, -20) sized 10x8, other rects zero.
            string frame = "<frame tx=\"{0}\" ty=\"{1}\" tw=\"24\" th=\"24\" cx=\"-12\" cy=\"0\" dur=\"100\" vx=\"0\" vy=\"0\" urx0=\"2\" ury0=\"-20\" urw0=\"10\" urh0=\"8\""
                + " urx1=\"0\" ury1=\"0\" urw1=\"0\" urh1=\"0\" urx2=\"0\" ury2=\"0\" urw2=\"0\" urh2=\"0\" urx3=\"0\" ury3=\"0\" urw3=\"0\" urh3=\"0\" />";
            File.WriteAllText(mFile, "<?xml version=\"1.0\"?><animation name=\"test\">" + string.Format(frame, 0, 0) + string.Format(frame, 24, 0)
                + string.Format(frame, 48, 48) + "<texture name=\"resources/bitmaps/gfx.png\" /><settings looping=\"True\" numloops=\"0\" /></animation>");

            Harness.Window(mFolder, 640, 480);
            // Must come before LoadResources, which hands DebugText.Font to the file dialog.
            DebugText.Init(new BitmapFont("resources/fonts/debugfont.fnt"));
            mEditor = new AnimationEditor();
            mEditor.LoadResources();
            Tick();
            // The dialog lists "..\" first and then the one file.
            Harness.Xdo("mousemove 180 73 mousedown 1");
            Tick();
            Harness.Xdo("mouseup 1");
            Tick();
        }

        /// <summary>
        /// Same order as the example program's tick, with DebugText.Render added before the swap.
        /// </summary>
        void Tick()
        {
            Harness.Pump();
            mEditor.Update();
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            mEditor.Draw();
            VectorRenderer.Render();
            DebugText.Render();
            Video.GLSwapBuffers();
        }

        /// <summary>
        /// Down and up fall in separate ticks, so the editor runs one Update with the key held and
        /// one after.
        /// </summary>
        void Press(string key)
        {
            Harness.Down(key);
            Tick();
            Harness.Up(key);
            Tick();
        }

        // Pauses on the last frame.
        void PauseOnShrine()
        {
            // Open leaves it playing, so Space pauses on whatever frame it reached; Right wraps
            // from the last frame to the first, so three steps at most reach the shrine.
            Press("space");
            for (int i = 0; i < 3 && Shown != Shrine; i++) Press("Right");
        }

        // A point inside the enlarged frame, above its handle.
        Color Shown { get { return Harness.Pixel(300, 300); } }

        XmlElement Saved(string tag, int index)
        {
            // Saves the current animation first, so every call rewrites the file.
            Press("F2");
            XmlDocument document = new XmlDocument();
            document.Load(mFile);
            return (XmlElement)document.GetElementsByTagName(tag)[index];
        }

        [Fact]
        public void PickedAnimationLoadsAndPlays()
        {
            Harness.OnScreen(() =>
            {
                Open();
                // Either of the first two frames is accepted since playback has already begun; a
                // change within six ticks shows it advances.
                Color first = Shown;
                Assert.Contains(first, new[] { Floor, Wall });
                for (int i = 0; i < 6 && Shown == first; i++) Tick();
                Assert.NotEqual(first, Shown);
            });
        }

        [Fact]
        public void ALongFileNameShortenedInTheListIsPickedWhole()
        {
            Harness.OnScreen(() =>
            {
                // A tile pixel means the file loaded, so the clicked row gave the full name.
                Open("an-animation-with-a-name-that-the-file-list-has-to-shorten");
                Assert.Contains(Shown, new[] { Floor, Wall });
            });
        }

        [Fact]
        public void SpacePausesAndArrowsStepFrames()
        {
            Harness.OnScreen(() =>
            {
                Open();
                PauseOnShrine();
                for (int i = 0; i < 6; i++) Tick();
                Assert.Equal(Shrine, Shown);
                Press("Right");
                Assert.Equal(Floor, Shown);
                Press("Right");
                Assert.Equal(Wall, Shown);
                // From Wall, two Lefts give Floor then wrap to Shrine, so the next Right gives
                // Floor.
                Press("Left");
                Press("Left");
                Press("Right");
                Assert.Equal(Floor, Shown);
                Press("Right");
                Press("space");
                for (int i = 0; i < 6 && Shown == Wall; i++) Tick();
                Assert.NotEqual(Wall, Shown);
            });
        }

        [Fact]
        public void LTogglesLooping()
        {
            Harness.OnScreen(() =>
            {
                Open();
                Press("l");
                Assert.Equal("False", Saved("settings", 0).GetAttribute("looping"));
                Press("l");
                Assert.Equal("True", Saved("settings", 0).GetAttribute("looping"));
            });
        }

        [Fact]
        public void InsertCopiesTheFrameAfterItAndDeleteKeepsOne()
        {
            Harness.OnScreen(() =>
            {
                Open();
                PauseOnShrine();
                // Right wraps to frame 0 (tx 0); Insert puts its copy at index 1, giving tx 0, 0,
                // 24, 48.
                Press("Right");
                Press("Insert");
                Assert.Equal(Floor, Shown);
                Assert.Equal(4, Saved("frame", 0).ParentNode.SelectNodes("frame").Count);
                Assert.Equal("0", Saved("frame", 1).GetAttribute("tx"));
                Assert.Equal("24", Saved("frame", 2).GetAttribute("tx"));
                // Delete does nothing with one frame left, so five presses on four frames leave
                // one.
                for (int i = 0; i < 5; i++) Press("Delete");
                Assert.Single(Saved("frame", 0).ParentNode.SelectNodes("frame"));
            });
        }

        [Fact]
        public void TabAndUpDownChangeTheFramesValues()
        {
            Harness.OnScreen(() =>
            {
                Open();
                PauseOnShrine();
                Press("Right");
                // Field 0 is tx: Up makes it 1; Tab to ty and Down makes -1; five Tabs reach dur,
                // where Shift+Up adds 10 for 110; two more reach rect0 y, and Up takes -20 to -19;
                // cx, never picked, stays -12.
                Press("Up");
                Press("Tab");
                Press("Down");
                for (int i = 0; i < 5; i++) Press("Tab");
                Harness.Down("shift");
                Press("Up");
                Harness.Up("shift");
                for (int i = 0; i < 2; i++) Press("Tab");
                Press("Up");
                XmlElement frame = Saved("frame", 0);
                Assert.Equal("1", frame.GetAttribute("tx"));
                Assert.Equal("-1", frame.GetAttribute("ty"));
                Assert.Equal("110", frame.GetAttribute("dur"));
                Assert.Equal("-19", frame.GetAttribute("ury0"));
                Assert.Equal("-12", frame.GetAttribute("cx"));
            });
        }

        [Fact]
        public void SavedFileLoadsBackTheSame()
        {
            Harness.OnScreen(() =>
            {
                Open();
                Press("l");
                // Insert copies whichever frame is playing into the next place, so index 3 holds
                // the shrine frame (48, 48) either way: pushed back by one, or copied after
                // itself.
                Press("Insert");
                Press("F2");
                Animation loaded = new Animation();
                loaded.Load("resources/animations/test");
                Assert.False(loaded.IsLooping());
                Assert.Equal(4, loaded.GetNumFrames());
                Assert.Equal(new Rectangle(48, 48, 24, 24), loaded.GetFrame(3).frame);
                Assert.Equal(new Point(-12, 0), loaded.GetFrame(3).handle);
                Assert.Equal(new Rectangle(2, -20, 10, 8), loaded.GetFrame(3).rects[0]);
                Assert.Equal("resources/bitmaps/gfx.png", loaded.GetTextureName());
            });
        }

        [Fact]
        public void ScreenShowsTheFrameItsHandleRectAndStatus()
        {
            Harness.OnScreen(() =>
            {
                Open();
                PauseOnShrine();
                // Handle on (320, 330); rects[0] from (328, 250) to (368, 282); status text top-left.
                Assert.Equal(Color.Yellow.ToArgb(), Harness.Pixel(317, 327).ToArgb());
                // ToArgb on both sides because a named Color does not equal one built from the
                // same ARGB. (317, 327) is the handle marker's corner, 3 up and left of (320,
                // 330); (5, 6) lies in the status text drawn from (4, 4).
                Assert.Equal(Color.Red.ToArgb(), Harness.Pixel(340, 250).ToArgb());
                Assert.Equal(Color.White.ToArgb(), Harness.Pixel(5, 6).ToArgb());
                Assert.Equal(Shrine, Shown);
            });
        }
    }
}
