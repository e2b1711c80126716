/*
 * Tracks the SDL mouse position and the left, middle and right buttons across two consecutive
 * samples, so callers can ask what is held now and what changed since the previous sample. Update
 * must run once per frame before any reads: it moves the current sample into the previous one and
 * reads a new one. The held, just-pressed and Movement values all compare those two samples.
 */
using SdlDotNet.Input;
using System.Drawing;

namespace Jalromex.Input
{
    public class MouseStateRecorder
    {
        int mPrevX = 0;
        int mPrevY = 0;
        int mCurrX = 0;
        int mCurrY = 0;

        bool mPrevLButtonDown = false;
        bool mPrevMButtonDown = false;
        bool mPrevRButtonDown = false;

        bool mCurrLButtonDown = false;
        bool mCurrMButtonDown = false;
        bool mCurrRButtonDown = false;

        /// <summary>
        /// Both samples start equal, so no button reads as just pressed and Movement stays zero
        /// until Update has run.
        /// </summary>
        public MouseStateRecorder()
        {
            mPrevX = mCurrX = Mouse.MousePosition.X;
            mPrevY = mCurrY = Mouse.MousePosition.Y;

            mPrevLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mPrevMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mPrevRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);

            mCurrLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mCurrMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mCurrRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
        }

        public void Update()
        {
            mPrevX = mCurrX;
            mPrevY = mCurrY;

            mCurrX = Mouse.MousePosition.X;
            mCurrY = Mouse.MousePosition.Y;

            mPrevLButtonDown = mCurrLButtonDown;
            mPrevMButtonDown = mCurrMButtonDown;
            mPrevRButtonDown = mCurrRButtonDown;

            mCurrLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mCurrMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mCurrRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
        }

        /// <summary>
        /// Setting X, Y or Position changes only the current sample; setting it to the previous
        /// position makes Movement zero for the rest of the frame.
        /// </summary>
        public int X { get { return mCurrX; } set { mCurrX = value; } }
        public int Y { get { return mCurrY; } set { mCurrY = value; } }

        public int XPrev { get { return mPrevX; } }
        public int YPrev { get { return mPrevY; } }

        public int PrevX { get { return mPrevX; } }
        public int PrevY { get { return mPrevY; } }

        public bool LButtonHeld { get { return mCurrLButtonDown; } }
        public bool MButtonHeld { get { return mCurrMButtonDown; } }
        public bool RButtonHeld { get { return mCurrRButtonDown; } }
        
        /// <summary>
        /// True only for the sample in which the button went down, for example down now but up at
        /// the previous Update.
        /// </summary>
        public bool LButtonJustPressed { get { return mCurrLButtonDown && !mPrevLButtonDown; } }
        public bool MButtonJustPressed { get { return mCurrMButtonDown && !mPrevMButtonDown; } }
        public bool RButtonJustPressed { get { return mCurrRButtonDown && !mPrevRButtonDown; } }

        public Point Position { get { return new Point(X, Y); } set { X = value.X; Y = value.Y; } }

        public Point Movement { get { return new Point(X - XPrev, Y - YPrev); } }
    }
}
