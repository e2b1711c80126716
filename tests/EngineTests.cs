using System.Drawing;
using Jalromex.World;
using Tao.OpenGl;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        [Fact]
        public void TileSetFromImageHasItsTileGridAndDraws()
        {
            Harness.OnScreen(() =>
            {
                Harness.Window(Harness.GameFolder, 640, 480);
                TileSet tileSet = new TileSet();
                tileSet.CreateFromTexture("resources/bitmaps/gfx.png", 24, 24);
                Assert.Equal(3, tileSet.Width);
                Assert.Equal(9, tileSet.NumTiles);
                Assert.Equal(new Rectangle(48, 24, 24, 24), tileSet.GetTileSourceRect(5));
                Assert.NotEqual(0, tileSet.Sprite.TextureId);
                tileSet.Sprite.Draw(tileSet.GetTileSourceRect(8), new Rectangle(0, 0, 24, 24), Color.White, false, false, 0);
                Assert.Equal(Gl.GL_NO_ERROR, Gl.glGetError());
                byte[] pixel = new byte[4];
                Gl.glReadPixels(12, 480 - 12, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
                Assert.Equal(new byte[] { 0xe0, 0xc0, 0x40 }, new[] { pixel[0], pixel[1], pixel[2] });
            });
        }
    }
}
