/*
 * Implements a vertical scrollbar widget: an up button, a down button and a draggable knob in a
 * track between them, all mData.Size wide and placed in the widget's local coordinates.
 * HandleInput moves the knob position mYPos on clicks and drags and clamps it to the track, and
 * StartY maps that position to an offset into the scrolled data. Recalibrate sizes the knob from
 * the ratio of visible height to data height and must be called whenever DataHeight or the widget
 * height changes, because until then the knob length keeps its old value, or zero if Recalibrate
 * has never run. Draw renders each part with the pressed image while it is held.
 */
using System;
using System.Drawing;

namespace Jalromex.UI
{
    public class ScrollBarYInitData : WidgetInitData
    {
        /// <summary>
        /// Width of the bar and the side length of each square end button; defaults to 10.
        /// </summary>
        public int Size { get { return mSize; } set { mSize = value; } }
        /// <summary>
        /// Height of the scrolled content, in the same units as the widget height. At the default
        /// 0, Recalibrate makes the knob fill the whole track.
        /// </summary>
        public int DataHeight { get { return mDataHeight; } set { mDataHeight = value; } }

        private int mSize = 10;
        private int mDataHeight = 0;
    }

    public class ScrollBarY : Widget
    {
        private ScrollBarYInitData mData;
        /// <summary>
        /// Knob length along the track, set only by Recalibrate.
        /// </summary>
        private int mScrollButtonSize;
        /// <summary>
        /// Knob offset from the top of the track, just below the up button. HandleInput keeps it
        /// between 0 and the track length minus the knob length.
        /// </summary>
        private int mYPos;
        /// <summary>
        /// Offset between the knob position and the mouse Y at the moment of the grab, so a drag
        /// keeps the grab point under the cursor.
        /// </summary>
        private int mYGrabRecord;

        // debounce helper variables
        private bool mDebounce = false;
        /// <summary>
        /// These flags only choose the pressed image in Draw; all three are cleared once the left
        /// button is released.
        /// </summary>
        private bool mUpPressed = false;
        private bool mDownPressed = false;
        private bool mScrollerPressed = false;

        public ScrollBarY(Jalromex.UI.UI manager, Rectangle localRect, ScrollBarYInitData initData):base(manager, localRect, initData)
        {
            mData = initData;
        }

        /// <summary>
        /// Height of the data being scrolled.
        /// </summary>
        public int DataHeight { get { return mData.DataHeight; } set { mData.DataHeight = value; } }

        /// <summary>
        /// Current Y position of the upper left area of the scrollbar's visible area.
        /// </summary>
        public int StartY 
        { 
            get 
            {
                // Maps knob position to data offset in proportion, with 10 added to the data
                // height first; e.g. track 100, mYPos 25 and DataHeight 390 give 0.25 * 400 = 100.
                float ratio = (float) mYPos / (float)ScrollBarRegionHeight;
                float data = (float)DataHeight + 10;

                return (int)(data * ratio); 
            } 
        }

        /// <summary>
        /// Track length is the widget height minus the two end buttons.
        /// </summary>
        int ScrollBarRegionHeight { get { return VisibleHeight - 2 * mData.Size; } }

        int VisibleHeight { get { return LocalRect.Height; } }

        /// <summary>
        /// End-button and knob rectangles are relative to the widget, not the screen.
        /// </summary>
        Rectangle mUpButtonRect { get { return new Rectangle(0, 0, mData.Size, mData.Size); } }
        Rectangle mDownButtonRect { get { return new Rectangle(0, LocalRect.Height - mData.Size, mData.Size, mData.Size); } }
        Rectangle mScrollerButtonRect
        {
            get { return new Rectangle(0, mData.Size + mYPos, mData.Size, mScrollButtonSize); }
        }

        Rectangle mScrollerRegion
        {
            // The track outline reaches one unit past the track at each end.
            get { return new Rectangle(0, mData.Size-1, mData.Size, ScrollBarRegionHeight+2); }
        }

        /// <summary>
        /// Recalculates where the knob is, and how deep the data
        /// in the scrollbar goes. Call this any time the underlying
        /// data changes size or position.
        /// </summary>
        public void Recalibrate()
        {
            // Knob length is the visible fraction of the data times the track length, but at least
            // 6; e.g. visible 200, data 800 and track 180 give 0.25 * 180 = 45. A shorter track or
            // a longer knob can push the knob past the end, so it is pulled back.
            if (DataHeight > VisibleHeight)
            {
                mScrollButtonSize = (int)(((float)VisibleHeight / (float)DataHeight) * ScrollBarRegionHeight);
                
                if (mScrollButtonSize < 6)
                    mScrollButtonSize = 6;

                if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
                {
                    mYPos = ScrollBarRegionHeight - mScrollButtonSize;
                }
            }
            else
            {
                // When all the data fits, the knob fills the track and scrolling returns to the
                // top.
                mYPos = 0;
                mScrollButtonSize = ScrollBarRegionHeight;
            }
        }

        public override bool HandleInput(Input.KeyboardStateRecorder keys, Input.MouseStateRecorder mouse)
        {
            // The base widget gets the input first; if it handles it, the scrollbar leaves its own
            // state untouched.
            bool inputHandled = base.HandleInput(keys, mouse);

            if (!inputHandled)
            {
                // if the mouse is no long pressed down,
                // don't keep the scroller pressed
                if (!mouse.LButtonHeld)
                {
                    // Releasing the button ends any press or drag and re-arms the debounce.
                    mUpPressed = false;
                    mDownPressed = false;
                    mScrollerPressed = false;
                    mDebounce = false;
                }

                // check if the scroller was grabbed
                if (mouse.LButtonJustPressed && Contains(mouse.Position))
                {
                    // A press acts only once: mDebounce stays set until the left button is no
                    // longer held.
                    if (!mDebounce)
                    {
                        mDebounce = true;

                        Rectangle upRect = mUpButtonRect;
                        // Part rectangles are local, so each is shifted by the widget's world
                        // position before the mouse test.
                        upRect.X += WorldPosition.X;
                        upRect.Y += WorldPosition.Y;

                        Rectangle downRect = mDownButtonRect;
                        downRect.X += WorldPosition.X;
                        downRect.Y += WorldPosition.Y;

                        if (upRect.Contains(mouse.Position))
                        {
                            mUpPressed = true;
                            // Each click on an end button steps the knob by 10 track units; the
                            // clamp below keeps it in range.
                            mYPos -= 10;
                        }
                        if (downRect.Contains(mouse.Position))
                        {
                            mDownPressed = true;
                            mYPos += 10;
                        }

                        Rectangle buttonRect = mScrollerButtonRect;
                        buttonRect.X += WorldPosition.X;
                        buttonRect.Y += WorldPosition.Y;

                        if (buttonRect.Contains(mouse.Position))
                        {
                            mScrollerPressed = true;
                            // Stores the knob-to-cursor offset that the drag below applies.
                            mYGrabRecord = mYPos - mouse.Y;
                        }
                    }

                    inputHandled = true;
                }
                if (mScrollerPressed)
                {
                    // While the knob is grabbed it follows the mouse on every call, even outside
                    // the widget, until release.
                    mYPos = mouse.Y + mYGrabRecord;
                }

                // Input stays claimed for as long as a press that started on the bar is held.
                if (mDebounce)
                    inputHandled = true;

                // clamp result
                if (mYPos < 0)
                {
                    mYPos = 0;
                }
                // Keeps the knob's bottom end inside the track.
                if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
                {
                    mYPos = ScrollBarRegionHeight - mScrollButtonSize;
                }
            }
            return inputHandled;
        }

        public override void Update()
        {
        }

        public override void Draw(Point location, Color color)
        {
            // The base widget is drawn first so the parts below draw over it.
            base.Draw(location, color);

            // draw up button
            Rectangle rect = mUpButtonRect;
            // Each part is drawn at its local rectangle, shifted by the widget's local position
            // and the parent's draw location.
            rect.X += LocalPosition.X + location.X;
            rect.Y += LocalPosition.Y + location.Y;

            if (!mUpPressed)
            {
                Manager.BaseButtonImage.DrawInside(rect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(rect, color);
            }

            // draw down bar
            rect = mDownButtonRect;
            rect.X += LocalPosition.X + location.X;
            rect.Y += LocalPosition.Y + location.Y;
            if (!mDownPressed)
            {
                Manager.BaseButtonImage.DrawInside(rect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(rect, color);
            }

            // draw scroller outline
            rect = mScrollerRegion;
            rect.X += LocalPosition.X + location.X;
            rect.Y += LocalPosition.Y + location.Y;
            // The track uses the pressed image in the given colour at a quarter of its brightness,
            // with alpha kept.
            Manager.BaseButtonPressedImage.DrawInside(rect, Color.FromArgb(color.A, color.R / 4, color.G / 4, color.B / 4));

            // draw scroller
            rect = mScrollerButtonRect;
            rect.X += LocalPosition.X + location.X;
            rect.Y += LocalPosition.Y + location.Y;
            if (!mScrollerPressed)
            {
                Manager.BaseButtonImage.DrawInside(rect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(rect, color);
            }
        }
    }
}
