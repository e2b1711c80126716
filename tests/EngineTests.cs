/*
 * Exercises the engine's parts one at a time: tile sets, the music sequencer, the state machine,
 * the roulette wheel, bitmap fonts, level saving, input recorders, the camera, tile and dynamic
 * collision, layer drawing and UI widgets. Tests that need GL or input open a window with
 * Harness.Window first, most of them inside Harness.OnScreen, and the drawing tests check their
 * output by reading framebuffer pixels with Harness.Pixel. The camera, state machine, roulette and
 * dynamic collision tests build their objects directly and open no window. FirstLayer and NewPane
 * are shared builders for a tiled layer and a tab pane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Jalromex.AI;
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Input;
using Jalromex.Sound;
using Jalromex.UI;
using Jalromex.World;
using SdlDotNet.Core;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The example game's folder under the harness root. The level test saves into a
        /// Harness.CopyOf it, and the other tests only read from it.
        /// </summary>
        static readonly string ExampleFolder = Path.Combine(Harness.Root, "Jalromex", "example");

        // A new layer with the example's tile sheet cut into 16-pixel tiles.
        static GridLayer FirstLayer(Level level)
        {
            level.Grid.AddNewLayer();
            TileSet tiles = new TileSet();
            tiles.CreateFromTexture("resources/bitmaps/tilesets/tiles.png", 16, 16);
            level.Grid.Layer(0).TileSet = tiles;
            return level.Grid.Layer(0);
        }

        [Fact]
        public void TileSetFromImageHasItsTileGridAndDraws()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                TileSet tileSet = new TileSet();
                tileSet.CreateFromTexture("resources/bitmaps/gfx.png", 24, 24);
                // A 24-pixel cut giving 3 columns and 9 tiles is a 3 by 3 grid. Tile 5 is at
                // column 5 % 3 = 2 and row 5 / 3 = 1, so its source rectangle starts at (48, 24).
                Assert.Equal(3, tileSet.Width);
                Assert.Equal(9, tileSet.NumTiles);
                Assert.Equal(new Rectangle(48, 24, 24, 24), tileSet.GetTileSourceRect(5));
                // GL never hands out texture name 0, so a zero id would mean no texture was
                // created.
                Assert.NotEqual(0, tileSet.Sprite.TextureId);
                // Tile 8 is the last cell, at column 2 and row 2, drawn over the window's top-left
                // 24-pixel square; the pixel check reads the center of that square.
                tileSet.Sprite.Draw(tileSet.GetTileSourceRect(8), new Rectangle(0, 0, 24, 24), Color.White, false, false, 0);
                Assert.Equal(Gl.GL_NO_ERROR, Gl.glGetError());
                Assert.Equal(Color.FromArgb(0xe0, 0xc0, 0x40), Harness.Pixel(12, 12));
            });
        }

        [Fact]
        public void MusicSequencerPlaysASegmentThenAnotherAfterItsPause()
        {
            // Each run gets a fresh temp folder, so File.Copy, which throws when the target
            // exists, can't hit files from an earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "music-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Resources/Audio/BGM"));
            foreach (string name in new[] { "a", "b" })
                File.Copy(Path.Combine(Harness.GameFolder, "resources/audio/ting.ogg"), Path.Combine(folder, "Resources/Audio/BGM", name + ".ogg"));
            List<float> finished = new List<float>();
            float clock = 0;
            Harness.Run(folder, () =>
            {
                Harness.Window(folder, 320, 240);
                MusicSequencer sequencer = new MusicSequencer();
                sequencer.AddSegment("a");
                sequencer.AddSegment("b");
                // Each finish records the running clock, which the Tick handler advances by the
                // frame's elapsed seconds before it updates the sequencer.
                Events.MusicFinished += (sender, e) => finished.Add(clock);
                Events.Tick += (sender, e) =>
                {
                    clock += e.SecondsElapsed;
                    sequencer.Update(e.SecondsElapsed);
                    // Quits once both segments have finished, or after 15 s, so a sequencer that
                    // never plays the second segment ends the loop instead of hanging it.
                    if (finished.Count == 2 || clock > 15) Events.QuitApplication();
                };
                Events.Run();
            }, tick => true);
            // The first segment starts after 2 s, the next 3 to 7 s after the first began.
            Assert.Equal(2, finished.Count);
            Assert.InRange(finished[0], 1.9f, 3f);
            // Because both clips are the same length, this gap is the gap between starts, checked
            // against 3 to 7 s with slack for frame timing.
            Assert.InRange(finished[1] - finished[0], 2.5f, 8f);
        }

        class Counter : FiniteState
        {
            /// <summary>
            /// Call counts, read by the test to tell which state got each call.
            /// </summary>
            public int Updates, Enters, Exits;
            public string Next;
            public Counter(string name, string next) : base(name) { Next = next; }
            /// <summary>
            /// Returns Next as the name of the state to move to. The test changes Next to steer the
            /// machine, and a state that returns its own name stays current without being entered
            /// again.
            /// </summary>
            public override string Update(float TimeInterval) { Updates++; return Next; }
            public override void onEnter() { Enters++; }
            public override void onExit() { Exits++; }
            /// <summary>
            /// Only "hit" names a target. The empty string for any other event leaves the current
            /// state in place, as the Event("nothing") check shows.
            /// </summary>
            public override string HandleEvent(string eventName) { return eventName == "hit" ? "hurt" : ""; }
        }

        [Fact]
        public void StateMachineEntersUpdatesSwitchesAndHandlesEvents()
        {
            FiniteStateMachine machine = new FiniteStateMachine();
            Counter idle = new Counter("idle", "idle"), walk = new Counter("walk", "idle"), hurt = new Counter("hurt", "hurt");
            machine.AddState(idle);
            machine.AddState(walk);
            machine.AddState(hurt);
            // Before Reset no state is current, so Update changes nothing and the current name is
            // empty.
            machine.Update(0.1f);
            Assert.Equal("", machine.GetCurrentStateName());

            // Reset enters walk directly and calls its onEnter once.
            machine.Reset("walk");
            Assert.Equal(1, walk.Enters);
            // walk's Update returns "idle", so this one call exits walk and makes idle current.
            machine.Update(0.1f);
            Assert.Equal("idle", machine.GetCurrentStateName());
            Assert.Equal(1, walk.Exits);
            // idle now runs its Update and returns "idle", which keeps it current; Enters stays at
            // 1, so staying in a state does not re-enter it.
            machine.Update(0.1f);
            Assert.Equal(1, idle.Updates);
            Assert.Equal(1, idle.Enters);

            machine.Event("nothing");
            Assert.Same(idle, machine.GetCurrentState());
            machine.Event("hit");
            Assert.Equal("hurt", machine.GetCurrentStateName());

            // Next now names a state that was never added, so the Update after the transition asks
            // for an unknown name and throws NullFSMStateException.
            idle.Next = "missing";
            // hurt is current at this point and its Update would return "hurt", so the machine is
            // moved back to idle first.
            machine.Transition("idle");
            Assert.Throws<NullFSMStateException>(() => machine.Update(0.1f));
            Assert.False(machine.CheckStateExists("missing"));
        }

        [Fact]
        public void RouletteWheelLandsOnSlicesByTheirWeight()
        {
            RouletteWheel wheel = new RouletteWheel();
            // An empty wheel returns the blank slice name rather than throwing.
            Assert.Equal(RouletteSlice.mBlankName, wheel.Spin());
            wheel.AddSlice("rare", 1);
            wheel.AddSlice("common", 3);
            // A fixed seed makes the 4000 spins repeatable. With weights 1 and 3, common should
            // win 3 spins in 4, about 3000, and the range allows 200 either way.
            RouletteWheel.mRandom = new Random(7);
            int common = 0;
            for (int i = 0; i < 4000; i++) if (wheel.Spin() == "common") common++;
            Assert.InRange(common, 2800, 3200);
            // Init empties the wheel, leaving no slices.
            wheel.Init();
            Assert.Equal(0, wheel.NumSlices());

            // Over 100 draws, RandomInRange is checked to stay within 3 and 7, both ends included.
            for (int i = 0; i < 100; i++) Assert.InRange(Utils.RandomInRange(3f, 7f), 3f, 7f);
        }

        [Fact]
        public void BitmapFontMeasuresLinesAndCodes()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                BitmapFont font = new BitmapFont("resources/fonts/debugfont.fnt");
                // "ab" measures 12, and the overload given 2 doubles it to 24.
                Assert.Equal(12, font.GetStringWidth("ab"));
                Assert.Equal(24, font.GetStringWidth("ab", 2));
                // Codes count in the plain width and not in the other; lines are measured apart.
                Assert.Equal(66, font.GetStringWidth("{c00ff00}ab"));
                // Lines are measured apart and the widest wins: "abc" gives 18, while the first
                // line is only "ab".
                Assert.Equal(18, font.GetStringWidthNoFormatting("{c00ff00}ab\n{J1}abc{/}"));
                // Deformat drops both codes and the newline, leaving just the letters.
                Assert.Equal("abc", font.Deformat("{j2}a{/}b\nc"));
                // X of the returned point is 18, the width of "bcd", the wider of the two lines
                // once the codes are left out.
                Assert.Equal(new Point(18, 10), font.PrintString("{J1}a\n{cff0000}bcd", 0, 0, Color.White));

                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                // The a is drawn green from x = 10, and {/} hands b back the passed white; (12,
                // 14) falls inside the a and (18, 14) inside the b.
                font.PrintString("{c00ff00}a{/}b", 10, 10, Color.White);
                Assert.Equal(Color.FromArgb(0, 255, 0), Harness.Pixel(12, 14));
                Assert.Equal(Color.FromArgb(255, 255, 255), Harness.Pixel(18, 14));

                // In a box: words wrap at their zoomed width, codes hold from word to word, and a
                // word after a newline follows the line it ended.
                Assert.Equal(20, font.PrintString("ab ab", new Rectangle(0, 0, 50, 100), Point.Empty, Color.White, 2f).Y);
                Assert.Equal(new Point(36, 10), font.PrintString("ab\ncd ef", new Rectangle(0, 0, 200, 100), Point.Empty, Color.White));
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                // Only the first word carries the green code, and (24, 34) falls in the second
                // word, b, so the color held across the space.
                font.PrintString("{c00ff00}a b", new Rectangle(10, 30, 200, 50), Point.Empty, Color.White);
                Assert.Equal(Color.FromArgb(0, 255, 0), Harness.Pixel(24, 34));

                // An unknown code throws, and so does measuring a character the font can't draw.
                Assert.Throws<Exception>(() => font.PrintString("{x}", 0, 0, Color.White));
                Assert.Throws<Exception>(() => font.GetStringWidth("\u00e9"));
            });
        }

        [Fact]
        public void LevelAndTileSetSaveAndLoadBack()
        {
            // Saves go into a copy, so the shared example folder is not changed.
            string folder = Harness.CopyOf(ExampleFolder);
            Harness.OnScreen(() =>
            {
                Harness.Window(folder, 640, 480);
                Jalromex.Example.ExampleEntityFactory factory = new Jalromex.Example.ExampleEntityFactory();
                Level level = new Level(factory);
                GridLayer layer = FirstLayer(level);
                // These edges are set on tile 6 before the resize. It loads back as None, so
                // SetTileSize is expected to drop tile data set earlier.
                layer.TileSet.GetTileData(6).mSolid = LevelTile.SolidEdges.Left | LevelTile.SolidEdges.Top;
                layer.TileSet.SetTileSize(32, 16);
                // Set after the resize, so this value survives the save and loads back as Right.
                layer.TileSet.GetTileData(3).mSolid = LevelTile.SolidEdges.Right;
                layer.TileSet.Save();
                // 3 by 2 tiles. (2, 1) is the last cell, set to index 7, flipped in X only,
                // rotated 90 and solid on its bottom edge.
                layer.SetSize(3, 2);
                layer.GetTile(2, 1).Set(7, true, false, 90, LevelTile.SolidEdges.Bottom);
                // One entity of type 2 at (40, 20); the loaded layer must hold exactly that one,
                // with the same type and position.
                layer.AddEntity(factory.CreateEntity(2, 40, 20, true, layer));
                level.Save("resources/levels/round");

                Level loaded = new Level(factory);
                loaded.Load("resources/levels/round");
                // The tile set's data is read back only after both Load and LoadResources.
                loaded.LoadResources();
                GridLayer back = loaded.Grid.Layer(0);
                Assert.Equal(new Size(3, 2), new Size(back.Width, back.Height));
                LevelTile tile = back.GetTile(2, 1);
                Assert.Equal(7, tile.mIndex);
                Assert.True(tile.mFlipX);
                Assert.False(tile.mFlipY);
                Assert.Equal(90, tile.mRotation);
                Assert.Equal(LevelTile.SolidEdges.Bottom, tile.mSolid);
                Entity entity = Assert.Single(back.Entities);
                Assert.Equal(new Point(40, 20), new Point(entity.X, entity.Y));
                Assert.Equal(2, entity.Type);
                Assert.Equal(32, back.TileSet.TileWidth);
                // 8 tiles at 32 by 16, cut from the same sheet FirstLayer cut into 16 by 16 tiles.
                Assert.Equal(8, back.TileSet.NumTiles);
                Assert.Equal(LevelTile.SolidEdges.Right, back.TileSet.GetTileData(3).mSolid);
                Assert.Equal(LevelTile.SolidEdges.None, back.TileSet.GetTileData(6).mSolid);

                // Loading a tile set from a path where nothing was saved throws.
                Assert.Throws<Exception>(() => new TileSet().Load("resources/levels/none"));
            });
        }

        [Fact]
        public void RecordersTellAHeldKeyAndButtonFromAJustPressedOne()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                KeyboardStateRecorder keys = new KeyboardStateRecorder();
                // The pointer is placed before the recorder is made, so its first Update measures
                // movement from (100, 100).
                Harness.Xdo("mousemove 100 100");
                Harness.Pump();
                MouseStateRecorder mouse = new MouseStateRecorder();
                Harness.Down("z");
                Harness.Xdo("mousemove 110 105 mousedown 1");
                Harness.Pump();
                // The first Update after the press sees the key and button go down, so both read
                // as just pressed and held. The pointer moved from (100, 100) to (110, 105), a
                // movement of (10, 5).
                keys.Update();
                mouse.Update();
                Assert.True(keys.KeyJustPressed(SdlDotNet.Input.Key.Z));
                Assert.True(keys.KeyHeld(SdlDotNet.Input.Key.Z));
                Assert.True(mouse.LButtonJustPressed);
                Assert.Equal(new Point(10, 5), mouse.Movement);
                // A second Update with no new events still reads them as held but no longer as
                // just pressed, and movement drops to zero.
                keys.Update();
                mouse.Update();
                Assert.False(keys.KeyJustPressed(SdlDotNet.Input.Key.Z));
                Assert.True(keys.KeyHeld(SdlDotNet.Input.Key.Z));
                Assert.False(mouse.LButtonJustPressed);
                Assert.True(mouse.LButtonHeld);
                Assert.Equal(Point.Empty, mouse.Movement);
                Harness.Up("z");
                Harness.Xdo("mouseup 1");
                Harness.Pump();
                // After the release and one Update, neither reads as held.
                keys.Update();
                mouse.Update();
                Assert.False(keys.KeyHeld(SdlDotNet.Input.Key.Z));
                Assert.False(mouse.LButtonHeld);
            });
        }

        [Fact]
        public void CameraMapsScreenAndWorldBothWaysAtItsZoom()
        {
            Camera2D camera = new Camera2D();
            camera.Target = new Vector(400, 300, 0);
            // 100 updates of 1/60 s let the camera ease onto its target, which then sits at the
            // screen center, so world (400, 300) maps to screen (400, 300).
            for (int i = 0; i < 100; i++) camera.Update(1 / 60f);
            Size screen = new Size(800, 600);
            Assert.Equal(new Point(400, 300), camera.WorldToScreen(new Point(400, 300), screen));
            camera.ZoomIn();
            Assert.Equal(2f, camera.Zoom);
            // At zoom 2, offsets from the center double. World (410, 310) is 10 right of and 10
            // below the center, which becomes 20 on screen, giving (420, 320); ScreenToWorld maps
            // it back.
            Assert.Equal(new Point(420, 320), camera.WorldToScreen(new Point(410, 310), screen));
            Assert.Equal(new Point(410, 310), camera.ScreenToWorld(new Point(420, 320), screen));
            camera.ZoomIn();
            Assert.Equal(3f, camera.Zoom);
            // Three ZoomOuts from 3 are expected to land at 0.5, so the zoom steps below 1 are not
            // whole numbers.
            camera.ZoomOut();
            camera.ZoomOut();
            camera.ZoomOut();
            Assert.Equal(0.5f, camera.Zoom);
            // At zoom 0.5 the 800 by 600 screen covers 1600 by 1200 of world centered on (400,
            // 300), so the left edge is 400 - 800 = -400 and the top is 300 - 600 = -300.
            Assert.Equal(new Rectangle(-400, -300, 1600, 1200), camera.GetScreenWindowInWorldCoords(screen));

            // Two half frames ease as far as one whole frame.
            Camera2D halves = new Camera2D(), whole = new Camera2D();
            halves.Target = whole.Target = new Vector(100, 0, 0);
            halves.Update(1 / 120f);
            halves.Update(1 / 120f);
            whole.Update(1 / 60f);
            // Compared to two decimal places, so the easing must follow elapsed time and not the
            // number of updates.
            Assert.Equal(whole.Position.X, halves.Position.X, 2);
        }

        [Fact]
        public void DynamicStopsAtASolidTileEdge()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(ExampleFolder, 640, 480);
                Level level = new Level(null);
                GridLayer layer = FirstLayer(level);
                layer.SetSize(8, 3);
                // Only the left edge of tile (4, 1) is solid. With 16-pixel tiles that edge is at
                // world x = 64, over y 16 to 31.
                layer.GetTile(4, 1).mSolid = LevelTile.SolidEdges.Left;
                EI_Dynamic size = new EI_Dynamic();
                size.mWidth = 8;
                size.mHeight = 8;
                // An 8 by 8 box, placed at (20, 28) and pushed right.
                Dynamic mover = new Dynamic((char)0, 1, size);
                mover.Position = new Vector(20, 28, 0);
                mover.Velocity = new Vector(1, 0, 0);
                layer.AddEntity(mover);
                mover.Layer = layer;
                for (int i = 0; i < 60; i++)
                {
                    // The velocity is set again each frame, so the push keeps going whatever the
                    // collision response left in it.
                    mover.Velocity = new Vector(1, 0, 0);
                    level.Update(1 / 60f);
                }
                // Its box, 8 wide around X, ends on the edge at x = 64.
                Assert.Equal(60, mover.X);
                Assert.NotEqual(Dynamic.CollisionType.None, mover.collisionR);

                // A box that ends on that edge does not reach the tile behind it.
                Assert.False(layer.IsSolidWorld(new Rectangle(48, 16, 16, 16), LevelTile.SolidEdges.Left));
                // The 16-wide box covers x 48 to 63. One more pixel of width reaches x = 64 and
                // the solid edge.
                Assert.True(layer.IsSolidWorld(new Rectangle(48, 16, 17, 16), LevelTile.SolidEdges.Left));
                // The grid-wide check also reports the box that ends on the edge as clear.
                Assert.False(level.Grid.IsSolidWorld(new Rectangle(48, 16, 16, 16), 0));
            });
        }

        [Fact]
        public void YSortOrdersEntitiesThatShareHeightsWithoutThrowing()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                // A layer that is not added to the level's grid and holds only these entities.
                GridLayer layer = new GridLayer(new Level(null));
                // Twenty-four entities on three rows, as blocks, blobs and the player stand.
                for (int i = 0; i < 24; i++)
                {
                    Entity entity = new Entity(0, i, null);
                    // Y is 12, 36 or 60, picked by i % 3, so eight entities share each height and
                    // the sort has to handle ties.
                    entity.Position = new Vector(i, 12 + (i % 3) * 24, 0);
                    layer.AddEntity(entity);
                }
                // The sort must not throw on the ties, and the loop that follows checks that Y
                // never decreases along the list.
                layer.YSortEntities();
                for (int i = 1; i < layer.Entities.Count; i++)
                    Assert.True(layer.Entities[i - 1].Y <= layer.Entities[i].Y);
            });
        }

        [Fact]
        public void DynamicCollisionFlagsEveryOverlapUntilItEnds()
        {
            DynamicCollision collision = new DynamicCollision();
            Dynamic[] objects = new Dynamic[3];
            for (int i = 0; i < 3; i++)
            {
                EI_Dynamic size = new EI_Dynamic();
                size.mWidth = 8;
                size.mHeight = 8;
                objects[i] = new Dynamic((char)0, i, size);
                // Each object is in the block group and also collides with it, so every pair is
                // tested.
                objects[i].CollisionFlags = objects[i].CollidesWith = CollisionFlags.block;
                collision.AddDynamic(objects[i]);
            }
            // The first two overlap; the last one comes onto the second and leaves again.
            objects[0].Position = new Vector(0, 0, 0);
            objects[1].Position = new Vector(4, 0, 0);
            // The third object goes from 100 to 8 and back to 100. At 8 its 8-wide box overlaps
            // the second one at 4, and once it is far away it must read as not intersecting again,
            // while the first two stay flagged on all three passes.
            foreach (int x in new[] { 100, 8, 100 })
            {
                objects[2].Position = new Vector(x, 0, 0);
                collision.UpdateDynamicCollision(1 / 60f);
                Assert.True(objects[0].Intersecting);
                Assert.True(objects[1].Intersecting);
                Assert.Equal(x == 8, objects[2].Intersecting);
            }
        }

        [Fact]
        public void LayerAndBlitterDrawWithoutVertexArrays()
        {
            Harness.OnScreen(() =>
            {
                // A driver with buffer objects and no vertex arrays: the layer draws through its
                // display lists.
                Harness.Window(ExampleFolder, 640, 480);
                GridLayer layer = FirstLayer(new Level(null));
                // mDisplayList is private, so it is read through reflection.
                FieldInfo field = typeof(GridLayer).GetField("mDisplayList", BindingFlags.NonPublic | BindingFlags.Instance);
                object support = field.GetValue(layer);
                // The two capability fields are overwritten to fake the driver named above.
                support.GetType().GetField("SupportVertexArrays").SetValue(support, false);
                support.GetType().GetField("SupportVertexBufferObjects").SetValue(support, true);
                // Written back so the change reaches the layer even if the field holds a struct,
                // for which GetValue returns a boxed copy.
                field.SetValue(layer, support);
                layer.SetSize(2, 2);
                // Tile 1 at (0, 0); the pixel read at (8, 8) falls inside it.
                layer.GetTile(0, 0).Set(1, false, false, 0, LevelTile.SolidEdges.None);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                layer.Draw(new Rectangle(0, 0, 640, 480), Point.Empty, 1, Color.White, false);
                Assert.Equal(Color.FromArgb(229, 157, 114), Harness.Pixel(8, 8));

                // The floor and wall tiles, flipped: the wall comes first.
                Harness.Window(Harness.GameFolder, 640, 480);
                Blitter blitter = new Blitter("resources/bitmaps/gfx.png", 16, false, true);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                // Drawn flipped in X, and Flush is called before the pixel is read.
                blitter.Draw(new Rectangle(0, 0, 48, 24), new Rectangle(0, 0, 48, 24), Color.White, 1f, true, false, 0);
                blitter.Flush();
                Assert.Equal(Color.FromArgb(0x80, 0x80, 0x80), Harness.Pixel(12, 12));
            });
        }

        /// <summary>
        /// The pane is placed 20 pixels down, inside a tab window's 300 by 200 rectangle, with
        /// 64-pixel tabs.
        /// </summary>
        static TabPane NewPane(Jalromex.UI.UI ui)
        {
            TabPaneInitData data = new TabPaneInitData();
            data.Title = "pane";
            data.TabWidth = 64;
            return new TabPane(ui, new Rectangle(0, 20, 300, 180), data);
        }

        [Fact]
        public void UiWithNoHandlerOrWindowImageSendsAndDraws()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                Jalromex.UI.UI ui = new Jalromex.UI.UI(new Rectangle(0, 0, 640, 480), new BitmapFont("resources/fonts/debugfont.fnt"));
                // A message with a null sender, target and data must go through without throwing
                // while the UI has no handler.
                ui.SendMessage(null, null, MessageType.User, 0, 0, null);

                // An index set on an empty tab window, then a pane added without selecting it.
                WindowInitData data = new WindowInitData();
                data.Title = "window";
                TabWindow tabs = new TabWindow(ui, new Rectangle(0, 0, 300, 200), data);
                // An index set while the window has no tabs, followed by an Update, must not fail.
                tabs.CurrentTabIndex = 0;
                tabs.Update();
                // The pane is added afterwards and drawn without being selected.
                tabs.AddTab(NewPane(ui));
                tabs.Draw(Point.Empty, Color.White);

                // The first entry, two lines, is scrolled above the top; the next one starts
                // below both.
                TextWidget text = new TextWidget(ui, new Rectangle(0, 300, 200, 100), new TextWidgetInitData());
                text.AddString("a\nb");
                text.AddString("c");
                // Shifts the text up 10 pixels from the widget's top at y = 300.
                text.OffsetY = -10;
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                text.Draw(Point.Empty, Color.White);
                // y = 314 lies in the second entry, c, which is drawn white; y = 304 lies where
                // the first entry would be, and it shows nothing white there.
                Assert.Equal(Color.FromArgb(255, 255, 255), Harness.Pixel(2, 314));
                Assert.NotEqual(Color.FromArgb(255, 255, 255), Harness.Pixel(2, 304));
            });
        }
    }
}
