/*
 * Tracks a 2D view that eases toward a target point, can follow an entity, and converts between
 * world and screen coordinates at a zoom factor. Position is the world point shown at the centre
 * of the screen, and Update moves it a frame-rate independent fraction of the way to Target. The
 * conversion methods derive the view from Position, Zoom and the screen size passed in, so their
 * results only match each other when they are given the same size.
 */
using SdlDotNet.Core;
using System.Drawing;

namespace Jalromex.World
{
    public class Camera2D
    {
        private Vector mPosition = new Vector(0.0f, 0.0f, 1.0f);
        public Vector Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public Vector Target = new Vector(0, 0, 1);
        /// <summary>
        /// When set, Update copies this entity's position into Target on each call, which overrides
        /// any Target set by hand.
        /// </summary>
        private Entities.Entity mTargetEntity = null;

        public Entities.Entity TargetEntity
        {
            get { return mTargetEntity; }
            set
            {
                mTargetEntity = value;
            }
        }

        private float mZoom = 1.0f;
        public float Zoom
        {
            get { return mZoom; }
            set
            {
                // Zero and negative values are ignored, and the previous zoom is kept.
                if (value > 0.0f)
                    mZoom = value;
            }
        }
        public void ZoomIn()
        {
            // Doubles at or below 1x and adds 1 above it, then truncates levels of 1 and over to
            // whole numbers: 0.25 → 0.5 → 1 → 2 → 3, and 1.5 → 2.5 → 2.
            if (Zoom <= 1.0f)
            {
                Zoom *= 2.0f;
            }
            else
            {
                Zoom += 1.0f;
            }

            if (Zoom >= 1.0f)
            {
                Zoom = (int)Zoom;
            }
        }

        public void ZoomOut()
        {
            // Subtracts 1 while the result stays above 1 and halves otherwise: 3 → 2 → 1 → 0.5 →
            // 0.25; 2.5 becomes 1.5, truncated to 1.
            if (Zoom - 1.0f > 1.0f)
            {
                Zoom -= 1.0f;
                Zoom = (int)Zoom;
            }
            else
            {
                Zoom /= 2.0f;
            }
        }

        public Camera2D()
        {

        }

        public void Update(float TimeInterval)
        {
            if (TargetEntity != null)
            {
                // The entity's position is read on every update, so the camera keeps following it
                // as it moves.
                Target = mTargetEntity.Position;
            }

            // At 60 updates per second amt is 1 and factor is 0.8, so each update covers 80% of
            // the remaining gap; two updates of half that time leave the same 20%.
            Vector diff = Target - mPosition;
            float amt = 60 * TimeInterval;
            float factor = 1.0f - (float)System.Math.Pow(0.2f, amt);
            diff *= factor;

            mPosition += diff;
        }

        public PointF GetScreenTopLeft(Size size)
        {
            // The visible world size is the screen size divided by zoom, truncated; e.g. 800x600
            // at zoom 2 covers 400x300, so the top-left is Position minus (200,150).
            int width = (int)(size.Width / Zoom);
            int height = (int)(size.Height / Zoom);

            int halfWidth = width / 2;
            int halfHeight = height / 2;

            PointF topLeft = new PointF(Position.X, Position.Y);
            topLeft.X -= halfWidth;
            topLeft.Y -= halfHeight;

            return topLeft;
        }

        public Point GetWorldOrigin(Size screenSize)
        {
            PointF topLeft = GetScreenTopLeft(screenSize);

            // This is where world (0,0) lands on screen: the negated top-left scaled by zoom; e.g.
            // a top-left of (100,50) at zoom 2 gives (-200,-100).
            Point originInScreenSpace = new Point((int)(-topLeft.X * Zoom), (int)(-topLeft.Y * Zoom));
            return originInScreenSpace;
        }

        public Rectangle GetScreenWindowInWorldCoords(Size size)
        {
            int width = (int)(size.Width / Zoom);
            int height = (int)(size.Height / Zoom);

            int halfWidth = width / 2;
            int halfHeight = height / 2;

            // Uses the same extent as GetScreenTopLeft, with the corner truncated to whole units.
            Rectangle viewRect = new Rectangle((int)(Position.X - halfWidth),
                                               (int)(Position.Y - halfHeight),
                                               width,
                                               height);
            return viewRect;

        }

        public Point WorldToScreen(Point WorldPosition, Size screenSize)
        {
            Point originInScreenSpace = GetWorldOrigin(screenSize);

            // Scales the world point by zoom and offsets it by the origin. Apart from integer
            // truncation, this is the inverse of ScreenToWorld.
            return new Point((int)(originInScreenSpace.X + WorldPosition.X * Zoom),
                             (int)(originInScreenSpace.Y + WorldPosition.Y * Zoom));
        }

        public Point ScreenToWorld(Point ScreenPosition, Size screenSize)
        {
            PointF topLeft = GetScreenTopLeft(screenSize);

            // Divides the screen point by zoom and adds the view's top-left; e.g. top-left
            // (100,50), zoom 2 and screen (40,20) give world (120,60).
            return new Point((int)(topLeft.X + ScreenPosition.X / Zoom),
                             (int)(topLeft.Y + ScreenPosition.Y / Zoom));

        }
    }
}
