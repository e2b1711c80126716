/*
 * Abstract base for UI elements. It holds a rectangle relative to the parent, a cached world
 * position, a fade alpha and a hidden flag. UpdateWorldPos, given the parent's location, sets the
 * world position that Contains and hit tests use. Draw instead receives the parent location and
 * builds its rectangle with GetRelativeRect. Update eases the alpha toward 0 or 255 on each call,
 * depending on Hidden. StartMask and EndMask clip drawing to a rectangle by using the depth buffer
 * as a mask.
 */
using System;
using System.Drawing;
using Jalromex.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using Jalromex.Debugging;
using Tao.OpenGl;

namespace Jalromex.UI
{
    public abstract class Widget
    {
        private UI mManager;

        public UI Manager
        {
            get { return mManager; }
        }

        private WidgetInitData mData = null;
        /// <summary>
        /// Name, Tooltip and Parent read through the init data, so a widget built with null init
        /// data throws on them.
        /// </summary>
        public string Name { get { return mData.Name; } }
        public string Tooltip { get { return mData.Tooltip; } }

        protected Rectangle mLocalRect;
        private Point mWorldPosition;
        private int mAlpha = 255;
        private bool mHidden = false;

        public int Alpha
        {
            get { return mAlpha; }
            set
            {
                mAlpha = value;
                // Clamping to 0..255 is also what stops the fade steps in Update from
                // overshooting.
                if (mAlpha < 0)
                    mAlpha = 0;
                if (mAlpha > 255)
                    mAlpha = 255;
            }
        }

        public void Show() { mHidden = false; }
        public void Hide() { mHidden = true; }

        public bool Hidden
        {
            get { return mHidden; }
            set { mHidden = value; }
        }

        public void SetParent(Widget parent) { mData.Parent = parent; }
        public Widget Parent { get { return mData.Parent; } }

        public Rectangle LocalRect
        {
            get { return mLocalRect; }
            set { mLocalRect = value; }
        }

        public Point LocalPosition
        {
            get { return mLocalRect.Location; }
            set { mLocalRect.Location = value; }
        }

        public int Width { get { return LocalRect.Width; } }
        public int Height { get { return LocalRect.Height; } }

        public Point WorldPosition
        {
            get { return mWorldPosition; }
            set { mWorldPosition = value; }
        }

        public Rectangle WorldRect
        {
            get
            {
                return new Rectangle(WorldPosition, LocalRect.Size);
            }
        }

        public Rectangle GetRelativeRect(System.Drawing.Point position)
        {
            return new Rectangle(
                LocalPosition.X + position.X,
                LocalPosition.Y + position.Y,
                LocalRect.Width,
                LocalRect.Height);
        }

        public Point GetRelativePos(System.Drawing.Point position)
        {
            return new Point(
                LocalPosition.X + position.X,
                LocalPosition.Y + position.Y);
        }

        public Widget(UI manager, Rectangle localRect, WidgetInitData initData)
        {
            mManager = manager;
            mLocalRect = localRect;
            mData = initData;
        }

        public bool Contains(Point point)
        {
            // Uses the world rectangle, so UpdateWorldPos must have run for the point to be
            // compared in screen space.
            Rectangle rect = new Rectangle(WorldPosition, LocalRect.Size);
            return rect.Contains(point);
        }

        public virtual void Update()
        {
            if (Hidden)
            {
                if (Alpha > 0)
                {
                    // Fading out goes 255, 169, 111, 73 and so on. The -1 keeps small values
                    // moving; alpha 2 or 1 gives -1, which is clamped to 0.
                    Alpha = (Alpha / 3) * 2 - 1;
                }
            }
            else
            {
                if (Alpha < 255)
                {
                    // Fading in goes 0, 86, 143, 181 and so on. The +1 closes small gaps: at 254
                    // the division gives 0, and alpha still reaches 255.
                    Alpha = Alpha + (255 - Alpha) / 3 + 1;
                }
            }
        }

        /// <summary>
        /// Returns true if the input event is used or gobbled (and shouldn't be passed
        /// to other widgets
        /// </summary>
        public virtual bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            return false;
        }

        public virtual void Draw(Point location, System.Drawing.Color color)
        {
        }

        public virtual void UpdateWorldPos(System.Drawing.Point location)
        {
            // Parent location plus local offset; for example, a parent at (100,50) and a local
            // (10,20) give (110,70).
            WorldPosition = new Point(location.X + mLocalRect.X, location.Y + mLocalRect.Y);
        }

        public virtual bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, Object dataObject)
        {
            return false;
        }

        #region Masking Stuff

        protected virtual void StartMask(Rectangle maskRect)
        {
            // With colour writes off, the quads below only write depth. The full-screen quad at z
            // -100 overwrites every pixel, so no earlier mask survives. The mask rectangle at z
            // 100 then gives pixels inside it a different depth.
            Gl.glColorMask(false, false, false, false);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_ALWAYS);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glDepthMask(true);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glVertex3f(0.0f, 0.0f, -100.0f);
            Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, 0.0f, -100.0f);
            Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, SdlDotNet.Graphics.Video.Screen.Height, -100.0f);
            Gl.glVertex3f(0.0f, SdlDotNet.Graphics.Video.Screen.Height, -100.0f);
            Gl.glColor4f(0, 0, 0, 1);
            Gl.glVertex3f(maskRect.Left, maskRect.Top, 100.0f);
            Gl.glVertex3f(maskRect.Right, maskRect.Top, 100.0f);
            Gl.glVertex3f(maskRect.Right, maskRect.Bottom, 100.0f);
            Gl.glVertex3f(maskRect.Left, maskRect.Bottom, 100.0f);
            Gl.glEnd();
            Gl.glColor4f(1, 1, 1, 1);
            Gl.glColorMask(true, true, true, true);
            // Depth writes are switched off so the clipped drawing leaves the mask unchanged.
            // GL_LESS then passes fragments in one depth region and rejects them in the other.
            Gl.glDepthMask(false);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LESS);
        }

        protected virtual void EndMask()
        {
            // Only the test is disabled. The mask depths stay in the buffer until the next
            // StartMask overwrites them.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
        }

        #endregion

        public virtual Widget GetTopMostWidgetUnder(Point point)
        {
            // Checks only this widget's own world rectangle, returning itself or null.
            if (Contains(point))
                return this;

            return null;
        }
    }
}
