/*
 * Vertical scroll bar that polls the SDL mouse directly and draws itself from a sprite sheet. From
 * top to bottom it stacks a 13 by 8 up arrow, a scroll region of height minus 16 pixels that holds
 * a thumb, and a 13 by 8 down arrow. The thumb's size reflects the share of the data that is
 * visible, and mYPos is its offset inside the region; ScrollY maps that offset back to a data
 * offset. Call Update once per frame, after which Scrolled tells whether the thumb moved during
 * that call.
 */
using Tao.OpenGl;
using Jalromex.Drawing;
using SdlDotNet.Graphics;
using System.Drawing;
using System.IO;
using SdlDotNet.Input;

namespace Jalromex.UI.Legacy
{
    public class ScrollBarY
    {
        GLSprite mDrawingSprite;

        private Rectangle mUpButtonRect { get { return new Rectangle(mX, mY, 13, 8); } }
        private Rectangle mDownButtonRect { get { return new Rectangle(mX, mY + mHeight - 8, 13, 8); } }
        private Rectangle mScrollerButtonRect { get { return new Rectangle(mX, mY + 8 + mYPos, 13, mScrollButtonSize); } }

        int mX;
        int mY;
        int mHeight;
        /// <summary>
        /// Set once in the constructor from the initial height; SetDimensions changes position and
        /// height but not this value or mVisibleHeight.
        /// </summary>
        int mScrollBarRegionHeight;
        int mVisibleHeight;
        int mTotalHeight;
        int mScrollButtonSize;
        /// <summary>
        /// Thumb offset in pixels from the top of the scroll region, kept between 0 and the region
        /// height minus the thumb size.
        /// </summary>
        int mYPos;

        /// <summary>
        /// Set on the first frame the primary button is down, so hit-testing happens only at the
        /// start of a press; moving onto a part after pressing elsewhere does not grab it.
        /// </summary>
        bool mDebounce = false;
        int mPrevMouseY = 0;
        bool mUpPressed = false;
        bool mDownPressed = false;
        bool mScrollerPressed = false;
        bool mScrolled = false;

        public ScrollBarY(string textureFilename, int x, int y, int heightInPixels, int dataHeightInPixels)
        {
            mDrawingSprite = new GLSprite(new Surface(Path.Combine(Program.DataPath, textureFilename)));

            SetDimensions(x, y, heightInPixels);
            mScrollBarRegionHeight = mHeight - 16;
            mVisibleHeight = mHeight;

            SetDataHeight(dataHeightInPixels);
        }

        public void SetDimensions(int x, int y, int totalHeightInPixels)
        {
            mX = x;
            mY = y;
            mHeight = totalHeightInPixels;
        }

        public void SetDataHeight(int totalDataHeightInPixels)
        {
            mTotalHeight = totalDataHeightInPixels;
            Recalibrate();
        }

        public void Recalibrate()
        {
            // Example: a height of 100 gives a region of 84; with data 400 tall, 100 / 400 of it
            // is visible, so the thumb is 21 pixels. When all the data fits, the thumb fills the
            // region and sits at the top.
            if (mTotalHeight > mVisibleHeight)
            {
                mScrollButtonSize = (int)(((float)mVisibleHeight / (float)mTotalHeight) * mScrollBarRegionHeight);

                // A minimum of 4 pixels keeps the thumb grabbable for very tall data, and the
                // offset is pulled back so the thumb still fits in the region.
                if (mScrollButtonSize < 4) mScrollButtonSize = 4;

                if (mYPos + mScrollButtonSize > mScrollBarRegionHeight)
                {
                    mYPos = mScrollBarRegionHeight - mScrollButtonSize;
                }
            }
            else
            {
                mYPos = 0;
                mScrollButtonSize = mScrollBarRegionHeight;
            }
        }

        public void Update()
        {
            mScrolled = false;

            // Releasing the button clears every pressed state; in this class the up and down flags
            // only select their pressed artwork in Draw.
            if (!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
            {
                mUpPressed = false;
                mDownPressed = false;
                mScrollerPressed = false;
                mDebounce = false;
            }

            if (Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mDebounce)
            {
                mDebounce = true;
                mPrevMouseY = Mouse.MousePosition.Y;
                int x = Mouse.MousePosition.X;
                int y = Mouse.MousePosition.Y;

                if (RectContains(mUpButtonRect, x, y))
                {
                    mUpPressed = true;
                }

                if (RectContains(mDownButtonRect, x, y))
                {
                    mDownPressed = true;
                }

                if (RectContains(mScrollerButtonRect, x, y))
                {
                    mScrollerPressed = true;
                }
            }

            if (mScrollerPressed)
            {
                // The thumb moves by the mouse's vertical movement since the last frame, clamped
                // to the region; Scrolled is set only if the clamped position actually changed.
                int delta = Mouse.MousePosition.Y - mPrevMouseY;
                if (delta != 0)
                {
                    int old = mYPos;
                    mYPos += delta;

                    if (mYPos < 0)
                    {
                        mYPos = 0;
                    }
                    if (mYPos + mScrollButtonSize > mScrollBarRegionHeight)
                    {
                        mYPos = mScrollBarRegionHeight - mScrollButtonSize;
                    }

                    if (old != mYPos) mScrolled = true;
                }
            }

            // Refreshing the stored Y on every held frame makes the next delta cover a single
            // frame.
            if (Mouse.IsButtonPressed(MouseButton.PrimaryButton))
            {
                mPrevMouseY = Mouse.MousePosition.Y;
            }
        }

        public void Draw(Color color)
        {
            // Binds the sheet, sets the tint and draws all parts as one batch of quads; for the
            // arrows and the thumb body, the source rows 16 pixels lower hold the pressed
            // variants.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            Gl.glBegin(Gl.GL_QUADS);

            {
                int px = 0;
                if (mUpPressed) px += 16;
                mDrawingSprite.DrawPrepare(new Rectangle(0, px, mUpButtonRect.Width, mUpButtonRect.Height));
                mDrawingSprite.DrawQuad(mUpButtonRect);
            }

            {
                int px = 8;
                if (mDownPressed) px += 16;
                mDrawingSprite.DrawPrepare(new Rectangle(0, px, mDownButtonRect.Width, mDownButtonRect.Height));
                mDrawingSprite.DrawQuad(mDownButtonRect);
            }

            {
                int px = 2;
                if (mScrollerPressed) px += 16;
                Rectangle r2 = mScrollerButtonRect;
                r2.Y += 1;
                // The thumb body stretches a 12-pixel-high slice of the sheet to the thumb's size,
                // then 2-pixel end pieces are drawn at the thumb's top and bottom.
                mDrawingSprite.DrawPrepare(new Rectangle(16, px, mScrollerButtonRect.Width, 12));
                mDrawingSprite.DrawQuad(r2);
                mDrawingSprite.DrawPrepare(new Rectangle(16, 0, 13, 2));
                mDrawingSprite.DrawQuad(new Rectangle(mX, mY + 7 + mYPos, 13, 2));
                mDrawingSprite.DrawPrepare(new Rectangle(16, 14, 13, 2));
                mDrawingSprite.DrawQuad(new Rectangle(mX, mY + 7 + mYPos + mScrollerButtonRect.Height, 13, 2));
            }

            Gl.glEnd();
        }

        public int ScrollY
        {
            get
            {
                // Example: with a region of 84, a 21-pixel thumb at its lowest offset of 63 gives
                // 63 / 84 = 0.75, and 0.75 * 401 truncates to 300, the start of the last 100
                // visible pixels of 400.
                float perc = (float)mYPos / (float)mScrollBarRegionHeight;
                float t = mTotalHeight + 1;

                return (int)(t * perc);
            }
        }

        public bool Scrolled { get { return mScrolled; } }

        /// <summary>
        /// The strict comparisons leave out the rectangle's edge pixels.
        /// </summary>
        private bool RectContains(Rectangle rect, int x, int y)
        {
            return (x > rect.Left && x < rect.Right &&
                y > rect.Top && y < rect.Bottom);
        }
    }

}
