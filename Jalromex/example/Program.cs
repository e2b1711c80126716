using System;
using Jalromex.Debugging;
using Jalromex.Editors;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.OpenGl;
using Tao.OpenGl;

namespace Jalromex.Example
{
    /// <summary>
    /// Hosts the map editor: an 800x600 GL window, an entity factory for the palette and a level
    /// with one layer, then the editor's update and draw every tick.
    /// </summary>
    class Program : Jalromex.Program
    {
        internal static MapEditor mEditor;

        [STAThread]
        public static void Main()
        {
            // The editor's layout is fixed to 800x600 and its constructor needs the GL context.
            Video.SetVideoMode(800, 600, 32, false, true, false, true, true);
            Video.WindowCaption = "Jalromex map editor";
            SurfaceGl.Mode2D = true;
            SetupDataPath("resources/fonts/debugfont.fnt");

            ExampleEntityFactory factory = new ExampleEntityFactory();
            Level level = new Level(factory);
            level.Grid.AddNewLayer();
            TileSet tileSet = new TileSet();
            tileSet.CreateFromTexture("resources/bitmaps/tilesets/tiles.png", 16, 16);
            level.Grid.Layer(0).TileSet = tileSet;
            level.Grid.Layer(0).SetSize(40, 30);
            mEditor = new MapEditor(factory, level);

            Events.Tick += new EventHandler<TickEventArgs>(OnTick);
            Events.Quit += new EventHandler<QuitEventArgs>(OnQuit);
            Events.Run();
        }

        static void OnTick(object sender, TickEventArgs args)
        {
            mEditor.Update(args.SecondsElapsed);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            mEditor.Draw();
            VectorRenderer.Render();
            Video.GLSwapBuffers();
        }

        static void OnQuit(object sender, QuitEventArgs args)
        {
            Events.QuitApplication();
        }
    }

    /// <summary>
    /// Types 0 to 2 are plain engine Dynamics of growing size, drawn as outlines; other types
    /// make nothing. The caller adds what it makes to a layer.
    /// </summary>
    class ExampleEntityFactory : EntityFactory
    {
        public ExampleEntityFactory()
            : base(new DynamicCollision())
        {
        }

        public override Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            if (type < 0 || type > 2)
                return null;

            EI_Dynamic initData = new EI_Dynamic();
            initData.mWidth = 8 + 8 * type;
            initData.mHeight = 8 + 8 * type;
            Dynamic dynamic = new Dynamic((char)type, id, initData);
            dynamic.Layer = layer;
            dynamic.Active = active;
            dynamic.Position = new Vector(x, y, 0);
            return dynamic;
        }

        public override int[] GetEntitySet()
        {
            return new int[] { 0, 1, 2 };
        }
    }
}
