// Stand-in for SdlDotNet.OpenGl (SdlDotNet is served by no registry here): a surface uploaded
// as an OpenGL texture, the base of the engine's GLSprite, and the 2D set-up of the GL window.
// Written from what the engine calls; Debian's Tao.OpenGl does the work.
using System;
using System.Drawing;
using Tao.OpenGl;
using Tao.Sdl;
using SdlDotNet.Graphics;

namespace SdlDotNet.OpenGl
{
    public class SurfaceGl
    {
        /// <summary>
        /// The GL texture name; 0 until Check uploads the surface.
        /// </summary>
        public int textureId;
        protected int textureWidth;
        protected int textureHeight;
        protected Surface surface;
        protected bool isFlipped;

        public SurfaceGl(Surface surface)
        {
            this.surface = surface;
            textureWidth = Surface.NextPowerOfTwo(surface.Width);
            textureHeight = Surface.NextPowerOfTwo(surface.Height);
        }

        public int TextureId { get { Check(); return textureId; } }
        public int TextureWidth { get { return textureWidth; } }
        public float WidthRatio { get { return (float)surface.Width / textureWidth; } }

        /// <summary>
        /// Uploads the surface through Refresh the first time it is needed.
        /// </summary>
        public void Check()
        {
            if (textureId == 0) Refresh(surface, isFlipped);
        }

        /// <summary>
        /// Uploads the surface, padded from its top-left to a power of two, with its top row at
        /// v = 0.
        /// </summary>
        public virtual void Refresh(Surface surface, bool flipSurface)
        {
            this.surface = surface;
            textureWidth = Surface.NextPowerOfTwo(surface.Width);
            textureHeight = Surface.NextPowerOfTwo(surface.Height);
            IntPtr copy = surface.CopyRgba(textureWidth, textureHeight);
            if (textureId == 0) Gl.glGenTextures(1, out textureId);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, textureWidth, textureHeight, 0,
                Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, new Surface(copy).Pixels);
            Sdl.SDL_FreeSurface(copy);
        }

        public virtual void Draw()
        {
            Draw(0, 0);
        }

        public virtual void Draw(float locationX, float locationY)
        {
            float u = WidthRatio, v = (float)surface.Height / textureHeight;
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, TextureId);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0); Gl.glVertex2f(locationX, locationY);
            Gl.glTexCoord2f(u, 0); Gl.glVertex2f(locationX + surface.Width, locationY);
            Gl.glTexCoord2f(u, v); Gl.glVertex2f(locationX + surface.Width, locationY + surface.Height);
            Gl.glTexCoord2f(0, v); Gl.glVertex2f(locationX, locationY + surface.Height);
            Gl.glEnd();
        }

        public virtual void Draw(Point location)
        {
            Draw(location.X, location.Y);
        }

        /// <summary>
        /// Setting it true readies the window for 2D drawing: pixel coordinates with the origin
        /// top-left and y down, textures tinted by the vertex colour, alpha blending, and a depth
        /// range in which z = 100 lies behind z = 0 and z = -100 in front, so a mask drawn at
        /// those depths clips later drawing at z = 0 under GL_LESS.
        /// </summary>
        public static bool Mode2D
        {
            set
            {
                if (!value) return;
                Gl.glViewport(0, 0, Video.Screen.Width, Video.Screen.Height);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                Gl.glOrtho(0, Video.Screen.Width, Video.Screen.Height, 0, -1000, 1000);
                Gl.glDepthRange(1, 0);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            }
        }
    }
}
