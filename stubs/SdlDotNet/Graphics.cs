// Stand-in for SdlDotNet.Graphics (SdlDotNet is served by no registry here): the window, image
// surfaces and a line primitive, written from what the game and the engine call. SDL 1.2 and
// SDL_image do the work through Debian's Tao.Sdl; lines are drawn with OpenGL, as the program
// draws everything else.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tao.OpenGl;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
    public static class Video
    {
        static Surface sScreen;

        public static Surface Screen { get { return sScreen; } }

        public static Surface SetVideoMode(int width, int height, int bitsPerPixel, bool resizable,
            bool openGl, bool fullScreen, bool hardwareSurface, bool frame)
        {
            if (Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_VIDEO) != 0)
                throw new InvalidOperationException(Sdl.SDL_GetError());
            if (sScreen == null) AppDomain.CurrentDomain.ProcessExit += delegate { Sdl.SDL_Quit(); };
            int flags = hardwareSurface ? Sdl.SDL_HWSURFACE : Sdl.SDL_SWSURFACE;
            if (resizable) flags |= Sdl.SDL_RESIZABLE;
            if (openGl) flags |= Sdl.SDL_OPENGL;
            if (fullScreen) flags |= Sdl.SDL_FULLSCREEN;
            if (!frame) flags |= Sdl.SDL_NOFRAME;
            if (openGl)
            {
                Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DOUBLEBUFFER, 1);
                Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DEPTH_SIZE, 16);
            }
            IntPtr handle = Sdl.SDL_SetVideoMode(width, height, bitsPerPixel, flags);
            if (handle == IntPtr.Zero)
                throw new InvalidOperationException(Sdl.SDL_GetError());
            sScreen = new Surface(handle);
            return sScreen;
        }

        public static string WindowCaption
        {
            set { Sdl.SDL_WM_SetCaption(value, value); }
        }

        public static void GLSwapBuffers()
        {
            Sdl.SDL_GL_SwapBuffers();
        }
    }

    public class Surface
    {
        internal IntPtr Handle;

        internal Surface(IntPtr handle) { Handle = handle; }

        public Surface(string filename)
        {
            Handle = SdlImage.IMG_Load(filename);
            if (Handle == IntPtr.Zero)
                throw new System.IO.FileNotFoundException(Sdl.SDL_GetError(), filename);
        }

        // SDL 1.2's SDL_Surface read at its native offsets (Tao's struct packs it for 32 bits):
        // flags, format, w, h, pitch, pixels.
        public int Width { get { return Marshal.ReadInt32(Handle, 2 * IntPtr.Size); } }
        public int Height { get { return Marshal.ReadInt32(Handle, 2 * IntPtr.Size + 4); } }
        internal IntPtr Pixels { get { return Marshal.ReadIntPtr(Handle, 3 * IntPtr.Size + 8); } }
        public Size Size { get { return new Size(Width, Height); } }
        public Rectangle Rectangle { get { return new Rectangle(0, 0, Width, Height); } }

        public void Blit(Surface source, Rectangle destinationRectangle, Rectangle sourceRectangle)
        {
            Sdl.SDL_Rect src = new Sdl.SDL_Rect((short)sourceRectangle.X, (short)sourceRectangle.Y,
                (short)sourceRectangle.Width, (short)sourceRectangle.Height);
            Sdl.SDL_Rect dst = new Sdl.SDL_Rect((short)destinationRectangle.X, (short)destinationRectangle.Y,
                (short)destinationRectangle.Width, (short)destinationRectangle.Height);
            Sdl.SDL_BlitSurface(source.Handle, ref src, Handle, ref dst);
        }

        /// <summary>
        /// A copy of this image in 32-bit RGBA, padded from its top-left to a power of two each
        /// way (what an OpenGL texture needs).
        /// </summary>
        public Surface CreateResizedSurface()
        {
            return new Surface(CopyRgba(NextPowerOfTwo(Width), NextPowerOfTwo(Height)));
        }

        internal IntPtr CopyRgba(int width, int height)
        {
            bool little = BitConverter.IsLittleEndian;
            IntPtr copy = Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, 32,
                little ? 0x000000FF : unchecked((int)0xFF000000), little ? 0x0000FF00 : 0x00FF0000,
                little ? 0x00FF0000 : 0x0000FF00, little ? unchecked((int)0xFF000000) : 0x000000FF);
            // Copy the alpha channel as it is instead of blending it onto the empty copy.
            Sdl.SDL_SetAlpha(Handle, 0, 255);
            Sdl.SDL_Rect src = new Sdl.SDL_Rect(0, 0, (short)Width, (short)Height);
            Sdl.SDL_Rect dst = new Sdl.SDL_Rect(0, 0, (short)Width, (short)Height);
            Sdl.SDL_BlitSurface(Handle, ref src, copy, ref dst);
            return copy;
        }

        internal static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value) result <<= 1;
            return result;
        }
    }
}

namespace SdlDotNet.Graphics.Primitives
{
    public struct Line
    {
        short mX1, mY1, mX2, mY2;

        public Line(short x1, short y1, short x2, short y2)
        {
            mX1 = x1; mY1 = y1; mX2 = x2; mY2 = y2;
        }

        public void Draw(Surface surface, Color color)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glColor4ub(color.R, color.G, color.B, color.A);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(mX1, mY1);
            Gl.glVertex2f(mX2, mY2);
            Gl.glEnd();
        }
    }
}
