/*
 * Drives the map editor in the example program from start to finish: each test lists mouse and key
 * actions as xdotool words, with checks as delegates between them, and Edit plays one step every
 * second tick of the running game on a fresh copy of the example's data. Click, Drag, Key, Type,
 * Tool and PickTiles turn screen positions and key names into those words, and Edit flattens their
 * arrays into one list. Checks run inside a tick on the game's own thread, so they read the
 * editor's level and the last drawn frame directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Jalromex.Editors;
using Jalromex.World;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Uses the map editor in the example that hosts it, with the mouse and keys, on a copy of
    /// the example's data. Layout: toolbox buttons on the right, the tile set window's tile
    /// (0, 0) at (512, 324), the help window over the map until H.
    /// </summary>
    public class MapEditorTests
    {
        /// <summary>
        /// The source data; every test edits only a copy of it made by Harness.CopyOf.
        /// </summary>
        static readonly string ExampleFolder = Path.Combine(Harness.Root, "Jalromex", "example");

        /// <summary>
        /// Read through the example's static field, so it is only meaningful while the example is
        /// running inside Edit or after it.
        /// </summary>
        static MapEditor Editor { get { return Jalromex.Example.Program.mEditor; } }
        static GridLayer Layer(int index) { return Editor.Level.Grid.Layer(index); }

        /// <summary>
        /// Runs the example; every other tick takes the next step: xdotool's words, or a check.
        /// </summary>
        static string Edit(params object[] steps)
        {
            // Edits and saves land in this copy, which is also the current directory for the whole
            // run.
            string folder = Harness.CopyOf(ExampleFolder);
            // Pressing and releasing H first closes the help window that covers the map.
            List<object> all = new List<object>(new object[] { "keydown h", "keyup h" });
            foreach (object step in steps)
            {
                // One level of nesting is flattened, so a helper's array and a single string or
                // delegate can be mixed in one call.
                if (step is object[]) all.AddRange((object[])step); else all.Add(step);
            }
            Harness.Run(folder, Jalromex.Example.Program.Main, tick =>
            {
                // Step k runs on tick 2k+2, so the game has one full tick of its own after every
                // step: tick 2 runs step 0, tick 4 runs step 1, and odd ticks do nothing here.
                int index = tick / 2 - 1;
                if (tick % 2 == 0 && index >= 0 && index < all.Count)
                {
                    // A Func<string> is built into its words only when its turn comes, so it can
                    // use values that earlier checks have filled in; an empty string adds a step
                    // that only waits.
                    if (all[index] is string) Harness.Xdo((string)all[index]);
                    else if (all[index] is Func<string>) Harness.Xdo(((Func<string>)all[index])());
                    else ((System.Action)all[index])();
                }
                // With n steps, tick 2n+2 gives index n, returns false and quits the game after
                // the last step has had its following tick.
                return index < all.Count;
            });
            // Returned so a test can look at files that the editor wrote.
            return folder;
        }

        static object[] Click(int x, int y, int button = 1)
        {
            // Three steps, so a click spans six ticks; button 3 is the right button.
            return new object[] { string.Format("mousemove {0} {1}", x, y), "mousedown " + button, "mouseup " + button };
        }

        static object[] Drag(int x1, int y1, int x2, int y2, int button)
        {
            // The mouse moves with the button held, which the editor reads as a drag from the
            // first point to the second.
            return new object[] { string.Format("mousemove {0} {1}", x1, y1), "mousedown " + button, string.Format("mousemove {0} {1}", x2, y2), "mouseup " + button };
        }

        static object[] Key(string key) { return new object[] { "keydown " + key, "keyup " + key }; }

        static object[] Type(string text)
        {
            List<object> steps = new List<object>();
            // xdotool needs the key name "period" for a full stop; letters and digits pass through
            // as they are.
            foreach (char c in text) steps.AddRange(Key(c == '.' ? "period" : c.ToString()));
            return steps.ToArray();
        }

        static object[] Tool(MapEditor.ButtonID button)
        {
            // Buttons sit in two columns, 31 px apart: even IDs on the left, odd IDs on the right.
            // For example, ID 5 is clicked at (780, 92).
            int i = (int)button;
            // A button acts on its release, and the editor on the tick after.
            List<object> steps = new List<object>(Click(749 + 31 * (i % 2), 30 + 31 * (i / 2)));
            // The empty step gives the editor its extra tick before the next action.
            steps.Add("");
            return steps.ToArray();
        }

        static object[] PickTiles(int x1, int y1, int x2, int y2)
        {
            // The offset of 8 aims at the middle of each 16-px tile from the window's tile (0, 0)
            // at (512, 324), so tile (1, 1) is at (536, 348); the right button picks a rectangle
            // of tiles as the brush.
            return Drag(520 + 16 * x1, 332 + 16 * y1, 520 + 16 * x2, 332 + 16 * y2, 3);
        }

        /// <summary>
        /// Cells of layer 0 that hold tile index, left to right then top down.
        /// </summary>
        static List<Point> Find(int index, bool flipX = false)
        {
            List<Point> found = new List<Point>();
            // Only unflipped tiles match by default, so a flipped copy of the same index is left
            // out.
            for (int y = 0; y < Layer(0).Height; y++)
                for (int x = 0; x < Layer(0).Width; x++)
                    if (Layer(0).GetTile(x, y).mIndex == index && Layer(0).GetTile(x, y).mFlipX == flipX) found.Add(new Point(x, y));
            return found;
        }

        [Fact]
        public void BrushesArePickedStampedCopiedTurnedAndFlipped()
        {
            // Picks tiles 5 and 6 side by side and stamps them once.
            Edit(PickTiles(1, 1, 2, 1), Click(200, 400),
                (System.Action)(() =>
                {
                    Point p = Assert.Single(Find(5));
                    Assert.Equal(6, Layer(0).GetTile(p.X + 1, p.Y).mIndex);
                }),
                Key("x"), Click(200, 440),
                (System.Action)(() =>
                {
                    // X flips the brush, so the pair comes out mirrored, with a flipped 6 on the
                    // left of a flipped 5.
                    Point p = Assert.Single(Find(6, true));
                    // The second stamp's 5 is flipped, so only the first stamp's 5 counted before
                    // this.
                    Assert.Equal(5, Layer(0).GetTile(p.X + 1, p.Y).mIndex);
                }),
                Drag(200, 400, 216, 400, 3), Click(300, 440),
                (System.Action)(() => Assert.Equal(2, Find(5).Count)),
                Key("z"), Click(400, 440),
                (System.Action)(() =>
                {
                    // Turned a quarter, the pair stands one above the other.
                    Point p = Find(5).Find(c => Layer(0).GetTile(c.X, c.Y).mRotation != 0);
                    // A right drag over the first stamp copied it back as the brush; the copy gave
                    // a second unflipped 5 and the turned stamp gives a third.
                    Assert.Equal(3, Find(5).Count);
                    Assert.Contains(6, new[] { Layer(0).GetTile(p.X, p.Y - 1).mIndex, Layer(0).GetTile(p.X, p.Y + 1).mIndex });
                }));
        }

        [Fact]
        public void PaintCollisionMarksTilesSolidAndRightClears()
        {
            Point cell = Point.Empty;
            // The cell is saved so the later checks look at the same place after the tool changes.
            Edit(PickTiles(1, 1, 1, 1), Click(200, 400),
                (System.Action)(() => cell = Assert.Single(Find(5))),
                Tool(MapEditor.ButtonID.PaintCollision), Click(200, 400),
                (System.Action)(() =>
                {
                    // The collision tool changes only the tile's edges and leaves its index alone.
                    Assert.Equal(LevelTile.SolidEdges.All, Layer(0).GetTile(cell.X, cell.Y).mSolid);
                    Assert.Equal(5, Layer(0).GetTile(cell.X, cell.Y).mIndex);
                }),
                Click(200, 400, 3),
                (System.Action)(() => Assert.Equal(LevelTile.SolidEdges.None, Layer(0).GetTile(cell.X, cell.Y).mSolid)));
        }
    
        [Fact]
        public void TileSetWindowAndEditButtonSetAndClearTileEdges()
        {
            // The click at (652, 328) switches edge editing on in the tile set window; y 342 lies
            // just inside the top of tile (1, 1), so tile 5 gets its top edge.
            Edit(Click(652, 328), Click(536, 342),
                (System.Action)(() => Assert.Equal(LevelTile.SolidEdges.Top, Layer(0).TileSet.GetTileData(5).mSolid)),
                Click(536, 342, 3),
                (System.Action)(() => Assert.Equal(LevelTile.SolidEdges.None, Layer(0).TileSet.GetTileData(5).mSolid)),
                Click(652, 328), Tool(MapEditor.ButtonID.EditTileset), Click(552, 370),
                (System.Action)(() => Assert.Equal(LevelTile.SolidEdges.Bottom, Layer(0).TileSet.GetTileData(10).mSolid)));
        }

        [Fact]
        public void EntitiesArePickedPlacedSnappedDraggedPipettedAndDeleted()
        {
            Jalromex.Entities.Entity first = null;
            Point screen = Point.Empty;
            // A Func rather than a string, because first is still null when the step list is
            // built; it aims 5 px above the entity's point.
            Func<string> overFirst = () => string.Format("mousemove {0} {1}", first.X + screen.X, first.Y + screen.Y - 5);
            Edit(Tool(MapEditor.ButtonID.EditSprites), Click(547, 343, 3), Click(200, 200),
                (System.Action)(() =>
                {
                    first = Assert.Single(Layer(0).Entities);
                    Assert.Equal(1, first.Type);
                    // The offset from entity coordinates to window coordinates, taken from the
                    // entity placed at (200, 200).
                    screen = new Point(200 - first.X, 200 - first.Y);
                }),
                Click(571, 346, 3), "keydown g", Click(293, 251), "keyup g",
                (System.Action)(() =>
                {
                    Jalromex.Entities.Entity second = Layer(0).Entities[1];
                    Assert.Equal(2, second.Type);
                    // Holding G while placing snaps the entity to the 16-px grid.
                    Assert.Equal(new Point(0, 0), new Point(second.X % 16, second.Y % 16));
                }),
                overFirst, "mousedown 1", "mousemove 240 195", "mouseup 1",
                (System.Action)(() => Assert.Equal(240 - screen.X, first.X)),
                // A drag that ends with G held snaps without an error window.
                overFirst, "mousedown 1", "mousemove 250 195", "keydown g mouseup 1", "keyup g", "",
                (System.Action)(() =>
                {
                    Assert.Equal(0, first.X % 16);
                    // The spot checked is where the entity test expects the error window, which
                    // would be white.
                    Assert.NotEqual(Color.White.ToArgb(), Harness.Pixel(205, 232).ToArgb());
                }),
                overFirst, "mousedown 3", "mouseup 3", Click(300, 300),
                (System.Action)(() => Assert.Equal(1, Layer(0).Entities[2].Type)),
                overFirst, "mousedown 1", "mouseup 1", Key("BackSpace"),
                (System.Action)(() =>
                {
                    // A left click selects the first entity and BackSpace removes it, which leaves
                    // two.
                    Assert.DoesNotContain(first, Layer(0).Entities);
                    Assert.Equal(2, Layer(0).Entities.Count);
                }));
        }

        [Fact]
        public void APaletteEntityWrappedToANewRowIsPicked()
        {
            // The palette made narrow: the widest entity wraps below the others.
            Edit(Tool(MapEditor.ButtonID.EditSprites), Drag(778, 450, 560, 450, 1), Click(548, 370, 3), Click(200, 200),
                (System.Action)(() => Assert.Equal(2, Assert.Single(Layer(0).Entities).Type)));
        }

        // The third tab's title shows only when there are two layers.
        static bool ThreeTabs { get { return Harness.Pixel(208, 20).ToArgb() == Color.White.ToArgb(); } }

        /// <summary>
        /// Gives a lambda a delegate type, which it needs to be passed as an object in the step
        /// list.
        /// </summary>
        static System.Action Check(System.Action check) { return check; }

        [Fact]
        public void LayersAreAddedMovedAndDeletedWithTheirTabs()
        {
            Edit(Tool(MapEditor.ButtonID.NewLayer),
                Check(() =>
                {
                    Assert.Equal(2, Editor.Level.Grid.NumLayers);
                    Assert.True(ThreeTabs);
                }),
                Click(150, 18), Tool(MapEditor.ButtonID.LayerDown),
                Check(() =>
                {
                    // The new layer is the one without an initialised tile set, so Initialised
                    // shows where it has moved.
                    Assert.False(Layer(0).TileSet.Initialised);
                    Assert.True(Layer(1).TileSet.Initialised);
                }),
                Click(250, 18), Tool(MapEditor.ButtonID.LayerUp),
                Check(() => Assert.False(Layer(1).TileSet.Initialised)),
                Click(150, 18), Tool(MapEditor.ButtonID.DeleteLayer),
                Check(() =>
                {
                    Assert.Equal(1, Editor.Level.Grid.NumLayers);
                    Assert.True(Layer(0).TileSet.Initialised);
                    Assert.False(ThreeTabs);
                }));
        }

        [Fact]
        public void TileSizeAndLayerSizeDialogsChangeTheLayer()
        {
            // Two BackSpaces clear the field's old value before the new size is typed; (400, 345)
            // confirms the dialog.
            Edit(Tool(MapEditor.ButtonID.TileSize), Key("BackSpace"), Key("BackSpace"), Key("8"), Click(400, 345),
                Check(() => Assert.Equal(new Size(8, 8), new Size(Layer(0).TileSet.TileWidth, Layer(0).TileSet.TileHeight))),
                Tool(MapEditor.ButtonID.SetLayerSize), Key("BackSpace"), Key("BackSpace"), Key("2"), Key("0"), Click(400, 345),
                Check(() => Assert.Equal(new Size(20, 20), new Size(Layer(0).Width, Layer(0).Height))));
        }

        [Fact]
        public void UndoAndRedoEachEdit()
        {
            // X only flips the brush, so U undoes the stamp itself.
            Edit(PickTiles(1, 1, 1, 1), Click(200, 400), Key("x"), Key("u"),
                Check(() => Assert.Empty(Find(5))),
                Key("i"),
                Check(() => Assert.Single(Find(5))),
                Tool(MapEditor.ButtonID.NewLayer), "mousemove 300 300", Key("u"),
                Check(() =>
                {
                    Assert.Equal(1, Editor.Level.Grid.NumLayers);
                    Assert.False(ThreeTabs);
                }),
                Key("i"),
                Check(() => Assert.True(ThreeTabs)),
                Key("u"), Tool(MapEditor.ButtonID.SetLayerSize), Key("BackSpace"), Key("BackSpace"), Key("9"), Click(400, 345), "mousemove 300 300",
                Key("u"),
                Check(() => Assert.Equal(40, Layer(0).Width)),
                Key("i"),
                Check(() => Assert.Equal(9, Layer(0).Width)),
                Key("u"),
                Check(() => Assert.Equal(40, Layer(0).Width)),
                Click(652, 328), Click(536, 342), Click(652, 328), "mousemove 300 300", Key("u"),
                Check(() => Assert.Equal(LevelTile.SolidEdges.None, Layer(0).TileSet.GetTileData(5).mSolid)),
                Tool(MapEditor.ButtonID.EditSprites), Click(547, 343, 3), Click(200, 200), Key("u"),
                Check(() => Assert.Empty(Layer(0).Entities)),
                Key("i"),
                Check(() => Assert.Single(Layer(0).Entities)));
        }

        [Fact]
        public void MapsAndTileSetsLoadAndSaveThroughTheFileDialog()
        {
            string folder = null;
            // Shrinks the tiles directly, so that reloading the tile set or its bitmap has to
            // bring the width back to 16 to pass.
            System.Action smallTiles = () => Layer(0).TileSet.SetTileSize(8, 8);
            folder = Edit(Tool(MapEditor.ButtonID.LoadMap), Type("example"), Key("Return"),
                Check(() =>
                {
                    Assert.Equal(16, Layer(0).Width);
                    Assert.Single(Layer(0).Entities);
                    Assert.Equal(LevelTile.SolidEdges.All, Layer(0).GetTile(0, 0).mSolid);
                }),
                Tool(MapEditor.ButtonID.SaveMap), Type("saved"), Key("Return"),
                smallTiles, Tool(MapEditor.ButtonID.LoadTileset), Type("tiles.tileset"), Key("Return"),
                Check(() => Assert.Equal(16, Layer(0).TileSet.TileWidth)),
                Tool(MapEditor.ButtonID.SaveTileset), Type("mine"), Key("Return"),
                smallTiles, Tool(MapEditor.ButtonID.TilesetBitmap), Type("tiles.png"), Key("Return"),
                Check(() => Assert.Equal(16, Layer(0).TileSet.TileWidth)));
            Level saved = new Level(new Jalromex.Example.ExampleEntityFactory());
            // The saved map is loaded again into a separate Level on the window's thread; its
            // relative path uses the copy, which is still the current directory.
            Harness.OnScreen(() =>
            {
                saved.Load("resources/levels/saved");
                Assert.Equal(16, saved.Grid.Layer(0).Width);
                Assert.Single(saved.Grid.Layer(0).Entities);
            });
            // The file dialog added the .tileset extension to the typed name.
            Assert.True(File.Exists(Path.Combine(folder, "resources/bitmaps/tilesets/mine.tileset")));
        }

        [Fact]
        public void ViewPansZoomsAndTogglesItsWindows()
        {
            Color before = Color.Empty;
            System.Action remember = () => before = Harness.Pixel(650, 200);
            // Builds a check that compares against before when the check runs, not when the list
            // is built.
            Func<Point, System.Action> changed = point => () => Assert.NotEqual(before, Harness.Pixel(point.X, point.Y));
            // Windows fade in and out over a few frames.
            object[] fade = { "", "", "", "", "", "", "", "" };
            // Loading "none" and dismissing with (592, 233) must change (205, 232). Holding Left
            // pans; W, H, T and Tab each change a sampled pixel; after C, collision drawing is
            // off.
            Edit(Tool(MapEditor.ButtonID.LoadMap), Type("none"), Key("Return"),
                fade, (System.Action)(() => before = Harness.Pixel(205, 232)), Click(592, 233), fade, changed(new Point(205, 232)),
                "mousemove 300 300", remember, "keydown Left", "", "", "keyup Left", changed(new Point(650, 200)),
                (System.Action)(() => before = Harness.Pixel(500, 400)), Key("w"), changed(new Point(500, 400)),
                (System.Action)(() => before = Harness.Pixel(400, 180)), Key("h"), fade, changed(new Point(400, 180)),
                (System.Action)(() => before = Harness.Pixel(749, 30)), Key("t"), fade, changed(new Point(749, 30)),
                (System.Action)(() => before = Harness.Pixel(536, 348)), Key("Tab"), fade, changed(new Point(536, 348)),
                Key("c"), Check(() => Assert.False(Editor.DrawCollision)));
        }
    }
}
