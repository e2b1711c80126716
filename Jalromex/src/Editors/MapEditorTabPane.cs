/*
 * Shows a level's tile grid inside an editor tab and reports mouse contact with it to the UI
 * manager as user messages tagged MapContact. HandleInput runs a small state machine around
 * mStealFocus. A button press inside the view pane sends Pressed and sets the flag. Each later
 * frame with a button still held sends Held and skips normal tab input, and the first frame with
 * both buttons up sends Released and clears the flag. Hovering without a press sends Over each
 * frame, and Draw adds the grid layers over what TabPane draws, then sends DrawOntoMap.
 */
using System;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using Jalromex.Input;
using Jalromex.Debugging;
using Jalromex.UI;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorTabPane : TabPane
    {
        /// <summary>
        /// Only its DrawCollision setting is read; when this is null, collision overlays stay off.
        /// </summary>
        private MapEditor mMapEditor = null;
        private Level mLevel = null;
        private Camera2D mCamera = null;
        /// <summary>
        /// Index of the layer being edited; any value outside 0..NumLayers-1, including the default
        /// -1, makes Draw show every layer at full colour.
        /// </summary>
        private int mLayer = -1;

        /// <summary>
        /// True from a press inside the view pane until both mouse buttons are up, and only acted
        /// on while this tab is Selected.
        /// </summary>
        bool mStealFocus = false;

        public MapEditorTabPane(UI.UI ui, Rectangle rect, TabPaneInitData data, Level level, Camera2D camera, int layer, MapEditor editor)
            : base(ui, rect, data)
        {
            mLevel = level;
            mCamera = camera;
            mLayer = layer;
            mMapEditor = editor;
        }

        public override void Update()
        {
            base.Update();
        }

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
            // While a drag is in progress the pane keeps the mouse: returning true before
            // base.HandleInput means the tab and child widgets see none of this frame's input.
            if (mStealFocus && Selected)
            {
                // On release the flag clears and handling falls through, so the same frame can
                // still send Over.
                if (!mouse.LButtonHeld && !mouse.RButtonHeld)
                {
                    mStealFocus = false;
                    // Release Camera Focus
                    Manager.SendMessage(
                    this,
                    null,
                    MessageType.User,
                    (int)MapEditor.MapEditorMessages.MapContact,
                    (int)MapEditor.MapContactMessages.Released,
                    null
                    );
                }
                else
                {
                    // Steal Camera Focus
                    Manager.SendMessage(
                        this,
                        null,
                        MessageType.User,
                        (int)MapEditor.MapEditorMessages.MapContact,
                        (int)MapEditor.MapContactMessages.Held,
                        null
                    );
                    return true;
                }
            }

			bool handled = base.HandleInput(keys, mouse);

            if (Selected)
            {
                // ViewPane is the pane's inner area in world coordinates, inset past the border,
                // so presses on the border never start a drag.
                if (ViewPane.Contains(mouse.Position))
                {
                    if (mouse.LButtonJustPressed || mouse.RButtonJustPressed)
                    {
                        // Steal Camera Focus
                        mStealFocus = true;
                        Manager.SendMessage(
                            this,
                            null,
                            MessageType.User,
                            (int)MapEditor.MapEditorMessages.MapContact,
                            (int)MapEditor.MapContactMessages.Pressed,
                            null
                        );
                        // Marked handled even if base.HandleInput returned false, so a parent
                        // container stops offering this input to later siblings.
                        handled = true;
                    }
                    else
                    {
                        // Grab Camera Focus
                        Manager.SendMessage(
                            this,
                            null,
                            MessageType.User,
                            (int)MapEditor.MapEditorMessages.MapContact,
                            (int)MapEditor.MapContactMessages.Over,
                            null
                        );
                    }
                }
            }

			return handled;
		}

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            // The grid is drawn after base.Draw, which has already drawn the pane's inside, tab
            // and child widgets, so the tiles cover them.
            if (Selected)
			{
                if (mLevel != null)
                {
                    bool drawCol = false;
                    if (mMapEditor != null) drawCol = mMapEditor.DrawCollision;

                    // The pane's screen position is the parent's drawing origin plus its local
                    // position; the bounds then shrink by border+1 on each side, e.g. a 200x150
                    // pane with a 4-pixel border gives a 190x140 area starting 5 pixels in.
                    Point myLocation = new Point(location.X + LocalPosition.X, location.Y + LocalPosition.Y);
                    Rectangle myBounds = new Rectangle(myLocation.X + Manager.BaseWindowImage.Border + 1, myLocation.Y + Manager.BaseWindowImage.Border + 1, Width - (Manager.BaseWindowImage.Border + 1) * 2, Height - (Manager.BaseWindowImage.Border + 1) * 2);
                    // The camera yields an origin for a view of this size, which is then offset by
                    // the bounds' screen corner before being handed to each layer's Draw.
                    Point clientOrigin = mCamera.GetWorldOrigin(myBounds.Size);
                    clientOrigin.X += myBounds.X;
                    clientOrigin.Y += myBounds.Y;

                    if (mLayer < 0 || mLayer >= mLevel.Grid.NumLayers)
                    {
                        // Layers are drawn from 0 upward, so higher indices end up on top.
                        for (int layer = 0; layer < mLevel.Grid.NumLayers; layer++)
                        {
                            // With all layers shown, the collision overlay is drawn on the top
                            // layer only, when the editor's DrawCollision setting is on.
                            mLevel.Grid.Layer(layer).Draw(myBounds, clientOrigin, mCamera.Zoom, color, drawCol && layer == mLevel.Grid.NumLayers - 1);
                        }
                    }
                    else
                    {
                        for (int layer = 0; layer < mLevel.Grid.NumLayers; layer++)
                        {
                            if (layer == mLayer)
                            {
                                mLevel.Grid.Layer(mLayer).Draw(myBounds, clientOrigin, mCamera.Zoom, color, drawCol);
                            }
                            else
                            {
                                // Other layers get the caller's colour at alpha 32 of 255 and
                                // never show collision, so the edited layer stands out.
                                mLevel.Grid.Layer(layer).Draw(myBounds, clientOrigin, mCamera.Zoom, Color.FromArgb(32, color), false);
                            }
                        }
                    }
                }

                // Sent on every draw while selected, even without a level, and only after the
                // layers are drawn.
                Manager.SendMessage(
                    this,
                    null,
                    MessageType.User,
                    (int)MapEditor.MapEditorMessages.DrawOntoMap,
                    0,
                    null
                );
            }
        }
    }
}
