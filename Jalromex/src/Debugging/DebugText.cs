/*
 * Queues text lines with screen positions and colours in a fixed static array and prints them with
 * one shared bitmap font when Render is called. Init must supply the font before any Render,
 * including the early flush DrawString makes when the queue fills. Camera must be set before
 * world-space strings are queued. Each Render empties the queue, and the array is reused every
 * frame.
 */
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.World;

namespace Jalromex.Debugging
{
    /// <summary>
    /// A singleton class for printing debugging text on the screen.  If the screen
    /// would become filled with debug strings, then it will block render them.
    /// The block size is specified by mMaxStringsPerFrame.
    /// </summary>
    public class DebugText
    {
        private struct ToRender
        {
            public string mText;
            public Point mPosition;
            public Color mColor;
        }

        private static readonly int mMaxStringsPerFrame = 128;

        /// <summary>
        /// Entries at or beyond mNumStrings hold stale data from earlier frames and are never read.
        /// </summary>
        private static ToRender[] mStrings = new ToRender[mMaxStringsPerFrame];
        private static int mNumStrings = 0;
        private static BitmapFont mFont = null;
        private static Camera2D mCamera = null;

        public static BitmapFont Font { get { return mFont; } }
        public static Camera2D Camera { get { return mCamera; } set { mCamera = value; } }

        public static void Init(BitmapFont font)
        {
            mFont = font;
        }

        public static void DrawString(string text, Point position, Color colour)
        {
            // With all 128 slots used, the queue is printed at once, so the 129th string lands in
            // slot 0 instead of running past the array.
            if (mNumStrings == mMaxStringsPerFrame)
                Render();

            mStrings[mNumStrings].mText = text;
            mStrings[mNumStrings].mPosition = position;
            mStrings[mNumStrings].mColor = colour;

            mNumStrings++;
        }

        public static void DrawStringWorldSpace(string text, Point position, Color colour)
        {
            // Converts against the current video surface size; with no Camera set, the call on the
            // null field throws a NullReferenceException.
            position = mCamera.WorldToScreen(position, SdlDotNet.Graphics.Video.Screen.Size);
            DrawString(text, position, colour);
        }

        public static void Render()
        {
            // The font is checked only here, so strings can be queued without a font until a flush
            // happens.
            if (mFont == null)
                throw new System.Exception("Please initialise this class with a valid BitmapFont.");

            for (int i = 0; i < mNumStrings; i++)
            {
                mFont.PrintString(mStrings[i].mText, mStrings[i].mPosition.X, mStrings[i].mPosition.Y, mStrings[i].mColor);
            }

            mNumStrings = 0;
        }
    }
}
