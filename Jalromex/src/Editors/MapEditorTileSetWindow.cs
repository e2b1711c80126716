/*
 * Shows a tile set's image in a pannable, zoomable pane of the map editor and turns mouse gestures
 * on it into User messages for the editor. HandleInput converts the mouse position into a tile
 * coordinate and an in-tile pixel offset. It then pans on a middle drag, paints collision while
 * collision mode is on (left sets, right clears), or selects a rectangle of tiles on a right drag.
 * A started gesture sets mStealFocus, so on later frames it is handled before child widgets see
 * input. Draw renders the image at mOffset and mZoom, an optional collision overlay and the
 * selection outline, while ReceiveMessage applies the zoom and collision-mode buttons built in the
 * constructor.
 */
using System.Drawing;
using Tao.OpenGl;
using Jalromex.UI;
using Jalromex.Input;
using Jalromex.World;
using Jalromex.Debugging;

namespace Jalromex.Editors
{
    /// <summary>
    /// Carries the tile set to show; the window reads and writes TileSet through this object rather
    /// than a field of its own, so anyone holding the same init data sees the change.
    /// </summary>
    public class MapEditorTileSetWindowInitData : WindowInitData
    {
        public MapEditorTileSetWindowInitData()
        {
        }

        private TileSet mTileSet;
        public TileSet TileSet
        {
            get { return mTileSet; }
            set { mTileSet = value; }
        }
    }

    public class MapEditorTileSetWindow : Window
    {
        /// <summary>
        /// Values carried in data1 of the User messages that the three title-bar buttons send back
        /// to this window; ReceiveMessage acts on them.
        /// </summary>
        internal enum TileSetWindowMessages
        {
            ZoomIn,
            ZoomOut,
            CollisionOn,
            CollisionOff
        }

        private MapEditorTileSetWindowInitData mData = null;
        private MapEditor mEditor = null;
        /// <summary>
        /// Scale factor that the zoom buttons change one whole step at a time, so it stays an
        /// integer from 1 to 10.
        /// </summary>
        private float mZoom = 1.0f;
        /// <summary>
        /// Set while a pan, collision stroke or tile selection is in progress; while set,
        /// HandleInput continues that gesture before the base class sees any input.
        /// </summary>
        private bool mStealFocus = false;

        private int mMouseTileX;
        private int mMouseTileY;

        /// <summary>
        /// Tile where the current selection began; the selection rectangle spans from here to the
        /// tile under the mouse, both ends included.
        /// </summary>
        private int mPinTileX;
        private int mPinTileY;

        /// <summary>
        /// Current tile selection in tile units; an X of -1 means there is no selection, which also
        /// hides the outline in Draw.
        /// </summary>
        Rectangle mTileRect = new Rectangle();

        private bool mCollisionMode = false;

        /// <summary>
        /// True only during a middle-button pan, which takes precedence over collision painting and
        /// selection.
        /// </summary>
        bool mDrag = false;
        /// <summary>
        /// Pan offset in screen pixels; Draw adds it to the pane origin and HandleInput subtracts
        /// it from the mouse position, so drawing and hit-testing stay in step.
        /// </summary>
        Point mOffset = new Point(-10, -10);

        //for showing things in the pane
        private Rectangle ViewPane { get { return new Rectangle(WorldPosition.X + 2, WorldPosition.Y + 14, Width - 4, Height - 16); } }

        public MapEditorTileSetWindow(UI.UI manager, Rectangle rect, MapEditorTileSetWindowInitData initData, MapEditor editor)
            : base(manager, rect, initData)
        {
            mData = initData;
            mTileRect.X = -1;
            mEditor = editor;

            // Buttons are laid out left to right from just left of the window's horizontal centre,
            // each 10 pixels square and 14 pixels apart, at the top border.
            int x = Width / 2 - manager.BaseWindowImage.Border;

            {
                ButtonInitData id = new ButtonInitData();
                // The collision button is sticky and sends CollisionOn when pressed and
                // CollisionOff when released, so mCollisionMode follows those two messages.
                id.OnPressedMessage = MessageType.User;
                id.OnReleasedMessage = MessageType.User;
                id.OnReleasedMessageData1 = (int)TileSetWindowMessages.CollisionOff;
                id.OnPressedMessageData1 = (int)TileSetWindowMessages.CollisionOn;
                id.Parent = this;
                id.Name = "ToggleCollisionMode";
                id.Sticky = true;
                id.Tooltip = "Toggle Collision Mode";

                int h = 10;
                Button bwCollision = new Button(manager, new Rectangle(x, manager.BaseWindowImage.Border, h, h), id);

                AddWidget(bwCollision);

                x += 14;
            }
            {
                ButtonInitData id = new ButtonInitData();
                id.OnReleasedMessage = MessageType.User;
                id.OnReleasedMessageData1 = (int)TileSetWindowMessages.ZoomOut;
                id.Parent = this;
                id.Name = "ZoomOut";
                id.Sticky = false;
                id.Tooltip = "Zoom Out";

                int h = 10;
                Button bwOut = new Button(manager, new Rectangle(x, manager.BaseWindowImage.Border, h, h), id);
                
                AddWidget(bwOut);

                x += 14;
            }
            {
                ButtonInitData id = new ButtonInitData();
                id.OnReleasedMessage = MessageType.User;
                id.OnReleasedMessageData1 = (int)TileSetWindowMessages.ZoomIn;
                id.Parent = this;
                id.Name = "ZoomIn";
                id.Sticky = false;
                id.Tooltip = "Zoom In";

                int h = 10;
                Button bwIn = new Button(manager, new Rectangle(x, manager.BaseWindowImage.Border, h, h), id);

                AddWidget(bwIn);
            }
        }

        public TileSet TileSet
        {
            get { return mData.TileSet; }
            set { mData.TileSet = value; }
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Works in two phases: a gesture already in progress is continued or finished first and
        /// may return early, so child widgets never see that frame's input. Only after
        /// base.HandleInput has handled the children can a new gesture start inside the pane. The
        /// result is true when this window or a child took the input.
        /// </summary>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            int offsetX = 0;
            int offsetY = 0;

            if (TileSet != null)
            {
                // The pane's content starts 2 pixels right and 14 pixels down from the window
                // origin, the same inset ViewPane and Draw use; all three must change together.
                Point worldPos = WorldPosition;
                worldPos.X += 2;
                worldPos.Y += 14;

                float x = (float)mouse.X - worldPos.X - mOffset.X;
                float y = (float)mouse.Y - worldPos.Y - mOffset.Y;

                // Example: tile width 16, zoom 2 and x = 70 give tile 70 / 32 = 2. The remaining
                // 70 - 64 = 6 screen pixels become an in-tile offset of 3 unscaled pixels.
                mMouseTileX = (int)(x / (TileSet.TileWidth * mZoom));
                mMouseTileY = (int)(y / (TileSet.TileHeight * mZoom));

                offsetX = (int)(x - (mMouseTileX * (TileSet.TileWidth * mZoom)));
                offsetY = (int)(y - (mMouseTileY * (TileSet.TileHeight * mZoom)));

                offsetX = (int)(offsetX / mZoom);
                offsetY = (int)(offsetY / mZoom);

                // Clamping keeps the tile coordinate inside the tile set when the mouse is beyond
                // the image, so selections and collision edits never name a tile outside Width or
                // Height.
                if (mMouseTileX < 0) mMouseTileX = 0;
                if (mMouseTileX >= TileSet.Width) mMouseTileX = TileSet.Width - 1;
                if (mMouseTileY < 0) mMouseTileY = 0;
                if (mMouseTileY >= TileSet.Height) mMouseTileY = TileSet.Height - 1;
            }

            if (mStealFocus)
            {
                if (mDrag)
                {
                    if (!mouse.MButtonHeld)
                    {
                        mStealFocus = false;
                        mDrag = false;
                    }
                    else
                    {
                        // Dragging moves the offset opposite to the mouse movement. Resetting the
                        // recorder's position to the previous frame's makes Movement zero for
                        // anything that reads the recorder later this frame.
                        mOffset.X -= mouse.Movement.X;
                        mOffset.Y -= mouse.Movement.Y;

                        SdlDotNet.Input.Mouse.MousePositionChange = new Point(-mouse.Movement.X, -mouse.Movement.Y);

                        mouse.Position = new Point(mouse.PrevX, mouse.PrevY);

                        // Returning here skips base.HandleInput, so child widgets receive nothing
                        // while the pan continues.
                        return true;
                    }
                }
                else if (mCollisionMode)
                {
                    // With both buttons held, SetCollision is sent, because the left button is
                    // tested first.
                    if (mouse.LButtonHeld || mouse.RButtonHeld)
                    {
                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;

                        // SetCollision is sent for the left button and UnsetCollision for the right,
                        // each with the tile and the offset inside it. This repeats every frame the
                        // button is held.
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)(mouse.LButtonHeld ? MapEditor.MapTileSetWindowMessages.SetCollision : MapEditor.MapTileSetWindowMessages.UnsetCollision), new Rectangle(mMouseTileX, mMouseTileY, offsetX, offsetY));

                        return true;
                    }
                    else if (!mouse.RButtonHeld && !mouse.LButtonHeld)
                    {
                        mStealFocus = false;
                        // When painting ends, CollisionDrawingEnd is sent with mTileRect.
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingEnd, mTileRect);
                        mTileRect.X = -1;
                    }
                }
                else
                {
                    if (mouse.RButtonHeld)
                    {
                        // Turns pin and mouse into a rectangle with positive size that includes
                        // both ends: a pin at 5 with the mouse at 2 gives X 2 and Width 4.
                        if (mMouseTileX >= mPinTileX)
                        {
                            mTileRect.X = mPinTileX;
                            mTileRect.Width = mMouseTileX - mPinTileX + 1;
                        }
                        else
                        {
                            mTileRect.X = mMouseTileX;
                            mTileRect.Width = mPinTileX - mMouseTileX + 1;
                        }

                        if (mMouseTileY >= mPinTileY)
                        {
                            mTileRect.Y = mPinTileY;
                            mTileRect.Height = mMouseTileY - mPinTileY + 1;
                        }
                        else
                        {
                            mTileRect.Y = mMouseTileY;
                            mTileRect.Height = mPinTileY - mMouseTileY + 1;
                        }

                        return true;

                    }
                    else if (!mouse.RButtonHeld && !mouse.LButtonHeld)
                    {
                        mStealFocus = false;
                        // Releasing the button sends the finished selection as GrabTiles and clears
                        // the outline.
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.GrabTiles, mTileRect);
                        mTileRect.X = -1;
                    }
                }
            }

            bool value = base.HandleInput(keys, mouse);

            // New gestures start only inside the pane. A middle press starts a pan in either mode
            // and wins over a left or right press in the same frame.
            if (ViewPane.Contains(mouse.Position))
            {
                if (mouse.MButtonJustPressed)
                {
                    value = true;
                    mStealFocus = true;
                    mDrag = true;
                }
                else if (mCollisionMode)
                {
                    if (mouse.LButtonJustPressed || mouse.RButtonJustPressed)
                    {
                        // CollisionDrawingStart is sent before the first Set or Unset of the
                        // stroke. Both messages carry the tile in X and Y and the in-tile offset
                        // in Width and Height.
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingStart, new Rectangle(mMouseTileX, mMouseTileY, offsetX, offsetY));
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)(mouse.LButtonJustPressed ? MapEditor.MapTileSetWindowMessages.SetCollision : MapEditor.MapTileSetWindowMessages.UnsetCollision), new Rectangle(mMouseTileX, mMouseTileY, offsetX, offsetY));

                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;

                        value = true;
                        mStealFocus = true;
                        mDrag = false;
                    }
                }
                else
                {
                    // In selection mode the left button does nothing here; a right press starts a
                    // one-tile selection pinned at the tile under the mouse.
                    if (mouse.RButtonJustPressed)
                    {
                        mDrag = false;
                        mStealFocus = true;

                        mTileRect.X = mMouseTileX;
                        mTileRect.Y = mMouseTileY;
                        mTileRect.Width = 1;
                        mTileRect.Height = 1;

                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;

                        value = true;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Everything drawn after the base frame is clipped to the pane between StartMask and
        /// EndMask.
        /// </summary>
        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            StartMask(ViewPane);

            if (TileSet != null)
            {
                if (TileSet.Surface != null)
                {
                    Point worldPos = GetRelativePos(location);
                    // The whole sheet is scaled by mZoom and drawn at the pane origin shifted by
                    // mOffset; drawRect is also the origin for the collision overlay and the
                    // selection outline.
                    int w = (int)(TileSet.Surface.Width * mZoom);
                    int h = (int)(TileSet.Surface.Height * mZoom);
                    Rectangle drawRect = new Rectangle(2 + worldPos.X + mOffset.X, 14 + worldPos.Y + mOffset.Y, w, h);

                    if (TileSet.Sprite != null)
                    {
                        TileSet.Sprite.Draw(new Rectangle(0, 0, TileSet.Surface.Width, TileSet.Surface.Height), drawRect, color, false, false, 0);
                    }

                    if (mEditor.DrawCollision)
                    {
                        // Texture 0 is bound so the overlay triangles are drawn in flat colour
                        // rather than sampling the tile sheet.
                        Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                        Gl.glBegin(Gl.GL_TRIANGLES);

                        int tileWidth = (int)(TileSet.TileWidth * mZoom);
                        int tileHeight = (int)(TileSet.TileHeight * mZoom);

                        int x, y, tx, ty;
                        // Tile data is indexed row by row as ty * Width + tx; tiles with no solid
                        // edges are skipped.
                        for (tx = 0; tx < TileSet.Width; tx++)
                        {
                            for (ty = 0; ty < TileSet.Height; ty++)
                            {
                                LevelTile.SolidEdges data = TileSet.GetTileData(ty * TileSet.Width + tx).mSolid;

                                if (data != 0)
                                {
                                    x = tx * tileWidth;
                                    y = ty * tileHeight;

                                    // Each tile gets four triangles, each running from its centre
                                    // to one edge. The centre vertex is fully transparent, and an
                                    // edge's two corners turn red at 0.7 alpha only when that
                                    // edge's bit is set. Solid edges therefore show as red that
                                    // fades toward the tile's middle.
                                    Gl.glColor4f(0, 0, 0, 0);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth / 2, drawRect.Y + y + tileHeight / 2); //center
                                    
                                    if ((data & LevelTile.SolidEdges.Top) != 0) Gl.glColor4f(1, 0, 0, .7f);
                                    Gl.glVertex2i(drawRect.X + x, drawRect.Y + y); //top left
                                    Gl.glVertex2i(drawRect.X + x + tileWidth, drawRect.Y + y); //top right

                                    Gl.glColor4f(0, 0, 0, 0);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth / 2, drawRect.Y + y + tileHeight / 2); //center

                                    if ((data & LevelTile.SolidEdges.Right) != 0) Gl.glColor4f(1, 0, 0, .7f);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth, drawRect.Y + y); //top right
                                    Gl.glVertex2i(drawRect.X + x + tileWidth, drawRect.Y + y + tileHeight); //bottom right

                                    Gl.glColor4f(0, 0, 0, 0);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth / 2, drawRect.Y + y + tileHeight / 2); //center

                                    if ((data & LevelTile.SolidEdges.Bottom) != 0) Gl.glColor4f(1, 0, 0, .7f);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth, drawRect.Y + y + tileHeight); //bottom right
                                    Gl.glVertex2i(drawRect.X + x, drawRect.Y + y + tileHeight); //bottom left

                                    Gl.glColor4f(0, 0, 0, 0);
                                    Gl.glVertex2i(drawRect.X + x + tileWidth / 2, drawRect.Y + y + tileHeight / 2); //center

                                    if ((data & LevelTile.SolidEdges.Left) != 0) Gl.glColor4f(1, 0, 0, .7f);
                                    Gl.glVertex2i(drawRect.X + x, drawRect.Y + y + tileHeight); //bottom left
                                    Gl.glVertex2i(drawRect.X + x, drawRect.Y + y); //top left
                                }
                            }
                        }

                        Gl.glEnd();
                    }


                    // The outline uses the same tile-to-pixel mapping as HandleInput, so it lines
                    // up with the tiles picked under the mouse.
                    if (mTileRect.X >= 0)
                    {
                        int x = drawRect.X + (int)(mTileRect.X * TileSet.TileWidth * mZoom);
                        int y = drawRect.Y + (int)(mTileRect.Y * TileSet.TileHeight * mZoom);

                        VectorRenderer.DrawRectNow(new Rectangle(x, y, (int)(mTileRect.Width * TileSet.TileWidth * mZoom), (int)(mTileRect.Height * TileSet.TileHeight * mZoom)), color);
                    }
                }
            }

            EndMask();
        }

        /// <summary>
        /// Handles User messages whose data1 matches one of this window's own values; anything
        /// else, including other User values, goes on to the base class.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            if (message == MessageType.User)
            {
                switch ((TileSetWindowMessages)data1)
                {
                    case TileSetWindowMessages.CollisionOn:
                        mCollisionMode = true;
                        return true;
                    case TileSetWindowMessages.CollisionOff:
                        mCollisionMode = false;
                        return true;
                    case TileSetWindowMessages.ZoomOut:
                        if (mZoom > 1)
                            mZoom--;
                        return true;
                    case TileSetWindowMessages.ZoomIn:
                        if (mZoom < 10)
                            mZoom++;
                        return true;
                }
            }
            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
}
