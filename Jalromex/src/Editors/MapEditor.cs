/*
 * Runs an interactive tile map editor on top of the engine's UI: it builds a fixed toolbox, a
 * full-screen layer tab window, a help window and two palettes, then reacts to input each frame
 * and to UI messages. Update records keyboard and mouse state, lets the UI claim the input first,
 * and only then moves the camera and handles shortcut keys. Widgets report clicks, map contact and
 * dialog results as User messages, and MessageHandler routes them by data1 and data2 to the
 * button, map, palette and dialog handlers. Every map edit is wrapped as an operation in the
 * action manager so undo and redo can replay it. Several fields are shared across these paths:
 * mCurrentLayer is recomputed from the selected tab every frame, mDrawLayer holds the tile brush,
 * and mPaintGridX/Y change meaning with the active mode.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Tao.OpenGl;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Core;
using SdlDotNet.Input;

using Jalromex.Drawing;
using Jalromex.World;
using Jalromex.Input;
using Jalromex.Entities;
using Jalromex.Debugging;
using Jalromex.UI;

namespace Jalromex.Editors
{
	public class MapEditor
	{
		/// <summary>
		/// Chooses how HandleMapContactMessage treats contact with the map: Tiles stamps the brush,
		/// Collision paints solid flags, and Sprites selects, moves and places entities.
		/// </summary>
		private enum MapModeType
		{
			Tiles,
			Collision,
			Sprites
		}
		/// <summary>
		/// The chosen value is sent out as MessageData2 of the file dialog and comes back as data2
		/// in MessageHandler, where it picks the load or save action for the chosen path.
		/// </summary>
		public enum MapEditorFileDialogOperations
		{
			LoadMap,
			SaveMap,
			LoadTileSet,
			SaveTileSet,
			NewTileSet
		}
		/// <summary>
		/// These values are the data1 of User messages and are cast back from int, so their order
		/// matters. ButtonDepressed is 0, which matches the data1 that every toolbox button sends.
		/// </summary>
		public enum MapEditorMessages { ButtonDepressed, DrawOntoMap, FileDialog, MapContact, TileViewer, LayerSizeEdit, SpriteViewer, TileSizeEdit }

		public UI.UI mUI;
		TabWindow mLayerTabWindow;
		Window mHelpWindow;
		TextWidget mHelpWidget;
		MapEditorTileSetWindow mTileDisplay;
		MapEditorSpriteWindow mSpriteDisplay;
		Window mToolbox;
		/// <summary>
		/// There is one row per ButtonID value from LoadMap to SetLayerSize, 15 rows in all. Column
		/// 0 is the tooltip, and column 1 is both the widget name and the suffix of the button
		/// image file.
		/// </summary>
		string[,] mButtonInfo;
		MapModeType mMapMode;

		Jalromex.World.Camera2D mCamera;
		BitmapFont mFont;

		KeyboardStateRecorder mControllers;
		Jalromex.Input.MouseStateRecorder mMouse;

		/// <summary>
		/// The O key cycles this through 1, 2, 0 and back to 1.
		/// </summary>
		int mRenderOnionLayers;
		bool mDrawCollision;

		/// <summary>
		/// The constructor fills this with one GL sprite for each layer's tile set surface, keyed
		/// by that surface.
		/// </summary>
		Dictionary<Surface, GLSprite> mTileSetSprites;

		/// <summary>
		/// Edits are bracketed as StartNewOperation, then AddAction, then EndCurrentOperation, so
		/// that one undo reverses a whole stroke or drag. OperationPending also serves as the "a
		/// drag is in progress" flag in the mouse handlers.
		/// </summary>
		ActionManager mActionManager;

		GraphicBox mTooltipBox;

		/// <summary>
		/// Holds the X of the selected entity's position when its drag began, so the move can be
		/// recorded from there when the drag ends.
		/// </summary>
		int mClickX;
		int mClickY;
		/// <summary>
		/// This field and the next have three meanings. When painting they hold the last grid cell
		/// written, so a cell held under the mouse is not recorded again. In tile mode a
		/// right-button press stores the anchor cell of the copy rectangle here. In sprite mode
		/// they hold the entity position minus the mouse position at pick-up.
		/// </summary>
		int mPaintGridX;
		int mPaintGridY;
		/// <summary>
		/// Holds the tile brush: a small grid of tiles that is stamped at the cursor. It is filled
		/// by a right-drag copy or by grabbing tiles from the palette, and Z, X and Y rotate and
		/// flip it.
		/// </summary>
		GridLayer mDrawLayer;
		/// <summary>
		/// Holds the grid rectangle being picked with the right button. An X of -1 means no copy is
		/// waiting to be taken into the brush.
		/// </summary>
		Rectangle mCopyRect;
		GraphicBox mDragBox;
		Level mLevel;
		/// <summary>
		/// This is a layer index, not a tab index. UpdateCurrentLayerIndex sets it each frame, and
		/// it becomes -1 when the level has no layers.
		/// </summary>
		int mCurrentLayer;
		/// <summary>
		/// This field and the next give the screen point on which the tile set image is centred
		/// when the EditTileset branch turns the mouse position into a tile set cell.
		/// </summary>
		int mTileSetX;
		int mTileSetY;
		EntityFactory mFactory;
		Entity mSelectedEntity;
		/// <summary>
		/// Holds the entity placed by a left click on empty map space. A right click on the map
		/// (pipette) or the entity palette sets it.
		/// </summary>
		Entity mBrushEntity;
		bool mDrawInstructions;

		/// <summary>
		/// Holds the value returned by mUI.Update. While it is true, shortcut keys, transform keys
		/// and CanDrawToMap are all held back.
		/// </summary>
		private bool mUIOverride;

		/// <summary>
		/// Each tab pane is constructed with the camera, so the tabs are rebuilt to pick up the new
		/// one.
		/// </summary>
		public Jalromex.World.Camera2D Camera
		{
			set
			{
				mCamera = value;
				ResetTabPane();
			}
		}

		public bool DrawCollision
		{
			get { return mDrawCollision; }
		}

		/// <summary>
		/// A null level is replaced by a new level with a single empty layer, so the grid always
		/// has at least one layer. The tabs are then rebuilt for the new layer count.
		/// </summary>
		public Jalromex.World.Level Level
		{
			get { return mLevel; }
			set
			{
				mLevel = value;
				if (value == null)
				{
					mLevel = new Jalromex.World.Level(mFactory);
					mLevel.Grid.AddNewLayer();
				}
				OnMapLoad();
			}
		}

		/// <summary>
		/// Each value indexes a row of mButtonInfo and is what a toolbox button sends as data2.
		/// Select (-1) falls outside the creation loop, and NumButtons (15) is the button count.
		/// </summary>
		public enum ButtonID
		{
			Select = -1,
			LoadMap = 0,
			SaveMap,
			LoadTileset,
			SaveTileset,
			TilesetBitmap,
			EditTileset,
			PaintTiles,
			PaintCollision,
			EditSprites,
			NewLayer,
			DeleteLayer,
			LayerUp,
			LayerDown,
			TileSize,
			SetLayerSize,
			NumButtons
		}

		/// <summary>
		/// These values arrive as data2 of MapContact messages. Only Tiles mode looks at them;
		/// Collision and Sprites mode ignore which kind of contact it was.
		/// </summary>
		public enum MapContactMessages
		{
			Over = 0,
			Pressed,
			Held,
			Released
		}

		/// <summary>
		/// These values arrive as data2 of TileViewer messages. CollisionDrawingStart and
		/// CollisionDrawingEnd bracket the Set and Unset messages of a single stroke.
		/// </summary>
		public enum MapTileSetWindowMessages
		{
			GrabTiles = 0,
			CollisionDrawingStart,
			CollisionDrawingEnd,
			SetCollision,
			UnsetCollision
		}

		public MapEditor(EntityFactory ef)
			: this(ef, null)
		{ }

		/// <summary>
		/// The order of construction matters. mLevel and mCamera must exist before CreateUI,
		/// because CreateMapView calls ResetTabPane, which reads mLevel.Grid and hands the camera
		/// to every tab pane. mUI must exist before any window is built.
		/// </summary>
		public MapEditor(EntityFactory ef, Level level)
		{
			mUI = null;
			mLayerTabWindow = null;
			mHelpWindow = null;
			mHelpWidget = null;
			mTileDisplay = null;
			mSpriteDisplay = null;
			mToolbox = null;
			mButtonInfo = new String[,]
				{
					{ "Load a map", "loadmap" },
					{ "Save this map", "savemap" },
					{ "Load a tileset", "loadtileset" },
					{ "Save this tileset", "savetileset" },
					{ "Start a new tile set with a new bitmap", "newtileset" },
					{ "Edit this tile set's properties", "edittileset" },
					{ "Paint tiles", "painttiles" },
					{ "Paint collision", "paintcollision" },
					{ "Edit entities", "entities" },
					{ "New layer", "newlayer" },
					{ "Delete this layer", "deletelayer" },
					{ "Move layer towards front", "layerforward" },
					{ "Move layer towards back", "layerback" },
					{ "Change tile size", "tilesize" },
					{ "Change layer size", "layersize" }
				};
			mMapMode = MapModeType.Tiles;

			mCamera = null;
			mControllers = new KeyboardStateRecorder();
			mMouse = new MouseStateRecorder();

			mRenderOnionLayers = 1;
			mDrawCollision = true;

			mTileSetSprites = new Dictionary<Surface, GLSprite>();

			mActionManager = new ActionManager();

			mTooltipBox = null;

			// The brush starts without a tile set. MapUpdate loads one the first time the mouse
			// touches the map in Tiles mode.
			mDrawLayer = new GridLayer(null);
			// An X of -1 marks that no copy rectangle is waiting.
			mCopyRect = new Rectangle(-1, -1, 0, 0);
			mDragBox = null;
			mLevel = null;
			mCurrentLayer = 0;
			mTileSetX = 400;
			mTileSetY = 300;
			mFactory = null;
			mSelectedEntity = null;
			mBrushEntity = null;
			mDrawInstructions = true;
			mUIOverride = false;

			mFactory = ef;

			if (level == null)
				mLevel = new Jalromex.World.Level(ef);
			else
				mLevel = level;
			// Dictionary.Add throws if two layers return the same Surface instance, so each layer
			// is expected to have a distinct tile set surface.
			int n = mLevel.Grid.NumLayers;

			for (int i = 0; i < n; i++)
			{
				mTileSetSprites.Add(mLevel.Grid.Layer(i).TileSet.Surface, new GLSprite(mLevel.Grid.Layer(i).TileSet.Surface));
			}

			mCamera = new Jalromex.World.Camera2D();
			// This is the same start point that Reset returns the camera to.
			mCamera.Target = new SdlDotNet.Core.Vector(400, 300, 0);
			mFont = new Jalromex.Drawing.BitmapFont("resources/fonts/debugfont.fnt");
			mUI = new UI.UI(new Rectangle(0, 0, 800, 600), mFont);

			mTooltipBox = new GraphicBox("resources/bitmaps/ui/raisedbox.png", 3);
			mUI.SetBaseWindowImage(mTooltipBox);

			GraphicBox pressedTooltipBox = new GraphicBox("resources/bitmaps/ui/pressedbox.png", 3);
			// Unpressed buttons reuse the raised window box, and pressed buttons get their own box
			// image.
			mUI.SetBaseButtonImage(mTooltipBox);
			mUI.SetBaseButtonPressedImage(pressedTooltipBox);

			mDragBox = new GraphicBox("resources/bitmaps/ui/lineborder.png", 2);

			// The brush starts as a single tile.
			mDrawLayer.SetSize(1, 1);

			CreateUI();
		}

		private void CreateUI()
		{
			// The handler is subscribed before any window is built, so messages from every window
			// created below reach MessageHandler.
			mUI.OnMessageEvent += new UI.UI.MessageEventHandler(MessageHandler);
			CreateToolbox();
			CreateMapView();
			CreateHelpWindow();
			CreateTileViewer();
			CreateSpriteViewer();
		}

		/// <summary>
		/// Builds the entity palette by asking the factory for entity types 0, 1, 2 and so on. A
		/// null result counts as a miss, and the loop stops after ten misses in a row. For example,
		/// if types 0 to 4 exist and 5 to 14 do not, the tenth miss comes at i = 14 and the loop
		/// ends. A gap of up to nine missing IDs is skipped over. The palette starts hidden because
		/// the editor starts in Tiles mode.
		/// </summary>
		private void CreateSpriteViewer()
		{
			WindowInitData winInitData = new WindowInitData();
			winInitData.Resizeable = true;
			winInitData.AlwaysOnTop = true;
			winInitData.CloseButton = false;
			winInitData.Moveable = true;
			winInitData.Name = "SpriteView";
			winInitData.Title = "Entity palette";
			winInitData.Tooltip = "Right click to pipette an entity - toggle with tab";

			mSpriteDisplay = new MapEditorSpriteWindow(mUI, new Rectangle(520, 320, 260, 270), winInitData);

			mUI.AddWindow(mSpriteDisplay);

			mSpriteDisplay.Hide();

			int i = 0;
			int errorCount = 0;
			bool finished = false;
			while (!finished)
			{
				Jalromex.Entities.Entity e = mFactory.CreateEntity(i, 0, 0, true, null);

				if (e == null)
				{
					errorCount++;
					if (errorCount >= 10) finished = true;
				}
				else
				{
					errorCount = 0;
					mSpriteDisplay.AddEntity(e);
				}
				i++;
			}
		}

		/// <summary>
		/// The palette is created visible and without a tile set. Update assigns the current
		/// layer's tile set to it every frame.
		/// </summary>
		private void CreateTileViewer()
		{
			MapEditorTileSetWindowInitData tsInitData = new MapEditorTileSetWindowInitData();
			tsInitData.AlwaysOnTop = true;
			tsInitData.CloseButton = false;
			tsInitData.Moveable = true;
			tsInitData.Name = "TileSetViewer";
			tsInitData.Resizeable = true;
			tsInitData.TileSet = null;
			tsInitData.Title = "Tile set";
			tsInitData.Tooltip = "Grab tiles with RMB - toggle window with tab";

			mTileDisplay = new MapEditorTileSetWindow(mUI, new Rectangle(520, 320, 260, 270), tsInitData, this);

			mUI.AddWindow(mTileDisplay);
		}

		/// <summary>
		/// Builds the help window that lists the editor's controls. The H key and mDrawInstructions
		/// show and hide it.
		/// </summary>
		private void CreateHelpWindow()
		{
			WindowInitData winInitData = new WindowInitData();
			winInitData.AlwaysOnTop = true;
			winInitData.Moveable = true;
			winInitData.Resizeable = true;
			winInitData.Name = "Help";
			winInitData.Title = "Help";
			winInitData.Tooltip = "Help window - toggle with 'h'";

			Window helpWindow = new Window(mUI, new Rectangle(100, 100, 556, 156), winInitData);
			mHelpWindow = helpWindow;
			mUI.AddWindow(helpWindow);

			TextWidgetInitData twInitData = new TextWidgetInitData();
			twInitData.Name = "HelpText";
			twInitData.Tooltip = "Help text - toggle with 'h'";
			twInitData.FillWindow = true;

			TextWidget tw = new TextWidget(mUI, new Rectangle(3, 16, 550, 150), twInitData);
			helpWindow.AddWidget(tw);
			mHelpWidget = tw;
			tw.AddString("Feel free to resize this window by dragging the corners.");
			tw.AddString("Space / Middle mouse / cursors - scroll view.");
			tw.AddString("C - toggle collision rendering.");
			tw.AddString("T - toggle toolbox.");
			tw.AddString("Tab - toggle palette.");
			tw.AddString("H - toggle this window.");
			tw.AddString("----");
			tw.AddString("Editing in the 'all layers' tab will operate on the top-most layer.");
			tw.AddString("Right mouse button is used as a pipette.");
			tw.AddString("Left mouse button is used to paint tiles, or in Entity mode to drag entities or to place new ones.");
			tw.AddString("The palette may also be resized.");
		}

		/// <summary>
		/// Builds the full-screen layer tab window, which cannot be moved, and fills its tabs
		/// through ResetTabPane.
		/// </summary>
		private void CreateMapView()
		{
			WindowInitData winInitData = new WindowInitData();
			winInitData.Moveable = false;
			winInitData.Name = "MapViewer";
			winInitData.Title = "Map viewer";

			TabWindow layerTabWindow = new TabWindow(mUI, new Rectangle(0, 0, Video.Screen.Width, Video.Screen.Height), winInitData);
			mLayerTabWindow = layerTabWindow;
			mUI.AddWindow(mLayerTabWindow);

			ResetTabPane();
		}

		/// <summary>
		/// Lays the buttons out in two columns. Each button is 32 px square with 31 px spacing, so
		/// neighbouring borders overlap by one pixel. For example, i=0 sits at (3,14), i=1 at
		/// (34,14) and i=2 at (3,45). Fifteen buttons fill eight rows, and the last one ends at y =
		/// 263, inside the 300 px window.
		/// </summary>
		private void CreateToolbox()
		{
			WindowInitData winInitData = new WindowInitData();
			winInitData.Moveable = true;
			winInitData.Name = "Toolbox";
			winInitData.Title = "toolbox";
			winInitData.AlwaysOnTop = true;
			winInitData.Tooltip = "T - show/hide";

			Window toolBox = new Window(mUI, new Rectangle(Video.Screen.Width - 70, 0, 69, 300), winInitData);
			mToolbox = toolBox;
			mUI.AddWindow(toolBox);

			Point pos = new Point(3, 14);
			int twoPerRow = 0;
			for (int i = 0; i < (int)ButtonID.NumButtons; i++)
			{
				ButtonInitData bInitData = new ButtonInitData();
				bInitData.OnReleasedMessage = MessageType.User;
				bInitData.Parent = toolBox;
				bInitData.Name = mButtonInfo[i, 1];
				bInitData.Image = true;
				bInitData.ImageResource = String.Format("resources/bitmaps/ui/button_{0}.png", mButtonInfo[i, 1]);
				bInitData.Text = false;
				// A data1 of 0 is MapEditorMessages.ButtonDepressed, so a released button is
				// routed to OnButtonDepressed with its index as the ButtonID.
				bInitData.OnReleasedMessageData1 = 0;
				bInitData.OnReleasedMessageData2 = i;
				bInitData.Tooltip = mButtonInfo[i, 0];

				Button b = new Button(mUI, new Rectangle(pos, new Size(32, 32)), bInitData);
				toolBox.AddWidget(b);

				pos.X += 31;
				twoPerRow++;
				if (twoPerRow == 2)
				{
					twoPerRow = 0;
					pos.X -= 62;
					pos.Y += 31;
				}
			}
		}

		/// <summary>
		/// LoadMap calls this before loading. It recentres the camera, clears the undo history so
		/// that undo cannot reach edits made to the previous map, and drops the selected entity and
		/// the brush entity.
		/// </summary>
		private void Reset()
		{
			mCamera.Target = new SdlDotNet.Core.Vector(400, 300, 0);
			mActionManager.Clear();
			mSelectedEntity = null;
			mBrushEntity = null;
		}

		/// <summary>
		/// Each frame the steps run in this order. Input is recorded first. The layer index is
		/// taken from the tab. The UI gets first claim on the input. The camera is updated, and
		/// then shortcut keys run only if the UI did not claim the input. Any exception is shown in
		/// an error window instead of escaping the frame.
		/// </summary>
		public void Update(float TimeInterval)
		{
			try
			{
				mControllers.Update();
				mMouse.Update();

				UpdateCurrentLayerIndex();

				mUIOverride = mUI.Update(mControllers, mMouse);

				// Clears any entity target each frame, leaving the Target point that KeyboardInput
				// moves in control of the camera.
				mCamera.TargetEntity = null;
				mCamera.Update(TimeInterval);

				if (!mUIOverride)
				{
					KeyboardInput();
				}

				// The index is -1 when the level has no layers, and then the palette keeps its
				// previous tile set.
				if (mCurrentLayer > -1)
				{
					if (mLevel.Grid != null && mLevel.Grid.Layer(mCurrentLayer) != null)
					{
						if (mTileDisplay != null)
						{
							mTileDisplay.TileSet = mLevel.Grid.Layer(mCurrentLayer).TileSet;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorWindow(ex);
			}
		}

		/// <summary>
		/// Space or the middle button pans by the mouse movement divided by zoom. For example, at
		/// zoom 2 a move of 10 px shifts the target by 5 world units. The pointer is then warped
		/// back and the recorded position restored, so the pointer stays put while panning. Arrow
		/// keys add a fixed 8 units per frame whatever the zoom.
		/// </summary>
		private void KeyboardInput()
		{
			Vector moveCamera = new Vector(0, 0, 0);
			if (mControllers.KeyHeld(Key.Space) || mMouse.MButtonHeld)
			{
				moveCamera += new Vector(mMouse.Movement.X / mCamera.Zoom, mMouse.Movement.Y / mCamera.Zoom, 0);
				Mouse.MousePositionChange = new Point(-mMouse.Movement.X, -mMouse.Movement.Y);
				mMouse.Position = new Point(mMouse.PrevX, mMouse.PrevY);
			}

			if (mControllers.KeyHeld(Key.LeftArrow)) moveCamera.X -= 8;
			if (mControllers.KeyHeld(Key.RightArrow)) moveCamera.X += 8;
			if (mControllers.KeyHeld(Key.UpArrow)) moveCamera.Y -= 8;
			if (mControllers.KeyHeld(Key.DownArrow)) moveCamera.Y += 8;

			mCamera.Target += moveCamera;

			if (mControllers.KeyJustPressed(Key.W)) mCamera.ZoomOut();
			if (mControllers.KeyJustPressed(Key.E)) mCamera.ZoomIn();

			if (mControllers.KeyJustPressed(Key.C)) mDrawCollision = !mDrawCollision;
			if (mControllers.KeyJustPressed(Key.H))
			{
				mDrawInstructions = !mDrawInstructions;
				if (mDrawInstructions)
				{
					mHelpWindow.Show();
				}
				else
				{
					mHelpWindow.Hide();
				}
			}
			// Tab toggles the palette that belongs to the current mode: the entity palette in
			// Sprites mode, and the tile palette otherwise.
			if (mControllers.KeyJustPressed(Key.Tab))
			{
				if (mMapMode == MapModeType.Sprites)
				{
					if (mSpriteDisplay.Hidden)
					{
						mSpriteDisplay.Show();
					}
					else
					{
						mSpriteDisplay.Hide();
					}
				}
				else
				{
					if (mTileDisplay != null)
					{
						if (mTileDisplay.Hidden)
						{
							mTileDisplay.Show();
						}
						else
						{
							mTileDisplay.Hide();
						}
					}
				}
			}

			if (mControllers.KeyJustPressed(Key.T))
			{
				if (mToolbox.Hidden) mToolbox.Show(); else mToolbox.Hide();
			}

			// Undo only runs while no mouse button is held, so it never interrupts an operation
			// that is still open. If the number of layers changed, an undone New Layer or Delete
			// Layer was reversed, and the tabs are rebuilt.
			if ((mControllers.KeyJustPressed(Key.U) && !(mMouse.LButtonHeld || mMouse.RButtonHeld)))
			{
				int layers = mLevel.Grid.NumLayers;
				mActionManager.Undo();
				if (layers != mLevel.Grid.NumLayers) ResetTabPane();
			}

			if ((mControllers.KeyJustPressed(Key.I) && !(mMouse.LButtonHeld || mMouse.RButtonHeld)))
			{
				int layers = mLevel.Grid.NumLayers;
				mActionManager.Redo();
				if (layers != mLevel.Grid.NumLayers) ResetTabPane();
			}

			// The value cycles 1 → 2 → 0 → 1.
			if (mControllers.KeyJustPressed(Key.O))
			{
				mRenderOnionLayers++;
				if (mRenderOnionLayers == 3) mRenderOnionLayers = 0;
			}
		}

		/// <summary>
		/// Tabs are added from the top layer down, and "All" is inserted at 0. With 3 layers the
		/// tabs are [All, Layer 2, Layer 1, Layer 0], so tab k maps to layer 3 − k, for example tab
		/// 3 maps to layer 0. Tab 0 ("All") maps to the top-most layer, the same layer as tab 1.
		/// </summary>
		private void UpdateCurrentLayerIndex()
		{
			mCurrentLayer = mLayerTabWindow.CurrentTabIndex;
			if (mCurrentLayer == 0)
			{
				mCurrentLayer = mLevel.Grid.NumLayers - 1;
			}
			else
			{
				mCurrentLayer = mLevel.Grid.NumLayers - mCurrentLayer;
			}
		}

		/// <summary>
		/// HandleMapContactMessage calls this with PaintCollision while in Collision mode. The
		/// EditTileset and EditSprites branches contain their own per-frame painting and dragging
		/// logic.
		/// </summary>
		private void OnButtonUpdate(ButtonID button)
		{
			Rectangle viewPane = mLayerTabWindow.CurrentTab.ViewPane;
			Rectangle camRect = mCamera.GetScreenWindowInWorldCoords(viewPane.Size);
			// Converts a screen point to world space: subtract the pane origin, divide by zoom,
			// then add the camera window's world origin. For example, with the pane at x=2, the
			// mouse at 202, zoom 2 and camRect.X = 100, the result is 100 + 100 = 200.
			int mouseWorldX = (int)((mMouse.X - viewPane.X) / mCamera.Zoom) + camRect.X;
			int mouseWorldY = (int)((mMouse.Y - viewPane.Y) / mCamera.Zoom) + camRect.Y;

			switch (button)
			{
				case ButtonID.LoadMap:
				case ButtonID.LoadTileset:
				case ButtonID.SaveMap:
				case ButtonID.SaveTileset:
				case ButtonID.TilesetBitmap:
				case ButtonID.TileSize:
				case ButtonID.SetLayerSize:
				case ButtonID.NewLayer:
				case ButtonID.DeleteLayer:
				case ButtonID.LayerUp:
				case ButtonID.LayerDown:
					break;

				case ButtonID.EditTileset:
					if (mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
						return;
					}
					Surface tileSet = null;
					if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
					{
						tileSet = mLevel.Grid.Layer(mCurrentLayer).TileSet.Surface;

						if (tileSet != null)
						{
							// Resetting the last cell to -1 makes the first cell under the mouse
							// always register.
							if ((mMouse.LButtonJustPressed || mMouse.RButtonJustPressed) && !mActionManager.OperationPending && CanDrawToMap)
							{
								mActionManager.StartNewOperation("Editing tile set collision");
								mPaintGridX = -1;
								mPaintGridY = -1;
							}

							if (mMouse.LButtonHeld)
							{
								int w = (int)(tileSet.Width * mCamera.Zoom);
								int h = (int)(tileSet.Height * mCamera.Zoom);

								// The image is centred at mTileSetX/Y and scaled by zoom, so its
								// left edge is mTileSetX − w/2. For example, a 256 px tile set at
								// zoom 1 has its left edge at 272. With 16 px tiles, a mouse at x
								// = 300 gives (300 − 272) / 16 = column 1.
								int gridx = (int)((mMouse.X - (mTileSetX - w / 2)) / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));
								int gridy = (int)((mMouse.Y - (mTileSetY - h / 2)) / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));

								if (mPaintGridX != gridx || mPaintGridY != gridy)
								{
									mPaintGridX = gridx;
									mPaintGridY = gridy;
									if (gridx >= 0 && gridx < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width)
									{
										if (gridy >= 0 && gridy < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
										{
											LevelTile tileData = new LevelTile();
											// Tile set entries are stored row-major, and
											// TileSet.Width counts tiles, so the entry index is
											// row × Width + column.
											tileData.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(gridy * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + gridx));
											tileData.mSolid = LevelTile.SolidEdges.All;
											mActionManager.AddAction(new MapEditorActionModifyTilesetData(mLevel.Grid.Layer(mCurrentLayer).TileSet, gridx, gridy, tileData, mLevel));
										}
									}
								}
							}
							if (mMouse.RButtonHeld)
							{
								int w = (int)(tileSet.Width * mCamera.Zoom);
								int h = (int)(tileSet.Height * mCamera.Zoom);

								int gridx = (int)((mMouse.X - (mTileSetX - w / 2)) / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom));
								int gridy = (int)((mMouse.Y - (mTileSetY - h / 2)) / (float)(mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom));

								if (mPaintGridX != gridx || mPaintGridY != gridy)
								{
									mPaintGridX = gridx;
									mPaintGridY = gridy;
									if (gridx >= 0 && gridx < mLevel.Grid.Layer(mCurrentLayer).TileSet.Width)
									{
										if (gridy >= 0 && gridy < mLevel.Grid.Layer(mCurrentLayer).TileSet.Height)
										{
											LevelTile tileData = new LevelTile();
											tileData.Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData(gridy * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + gridx));
											tileData.mSolid = LevelTile.SolidEdges.None;
											mActionManager.AddAction(new MapEditorActionModifyTilesetData(mLevel.Grid.Layer(mCurrentLayer).TileSet, gridx, gridy, tileData, mLevel));
										}
									}
								}
							}
							// The operation is closed only once both buttons are up, so a stroke
							// that mixes both buttons undoes as one step.
							if (mActionManager.OperationPending && !mMouse.RButtonHeld && !mMouse.LButtonHeld)
							{
								mActionManager.EndCurrentOperation();
							}
						}
					}
					break;

				case ButtonID.EditSprites:
					if (mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
						return;
					}
					bool mousePosValid = CanDrawToMap;
					if (mMouse.RButtonHeld && mMouse.LButtonHeld) return;
					EditSprites(mouseWorldX, mouseWorldY, mousePosValid);
					break;

				case ButtonID.PaintTiles:
					break;

				case ButtonID.PaintCollision:
					if (mLevel.Grid.Layer(mCurrentLayer) == null)
					{
						MessageBox("Please load a map or create a new layer.");
					}
					else
					{
						// A left press starts a stroke that marks all edges solid, and a right
						// press starts one that clears them. Both strokes share one operation
						// until both buttons are released.
						if ((mMouse.LButtonJustPressed || mMouse.RButtonJustPressed) && !mActionManager.OperationPending)
						{
							mActionManager.StartNewOperation("Drawing collision");
							mPaintGridX = -1;
							mPaintGridY = -1;
						}

						if (mMouse.LButtonHeld)
						{
							// The grid cell is the world position divided by the tile size.
							// IsInGridWorld then rejects points outside the current layer before
							// anything is recorded.
							int paintGridX = mouseWorldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
							int paintGridY = mouseWorldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
							if (mLevel.Grid.IsInGridWorld(mouseWorldX, mouseWorldY, mCurrentLayer))
							{
								if (mPaintGridX != paintGridX || mPaintGridY != paintGridY)
								{
									mPaintGridX = paintGridX;
									mPaintGridY = paintGridY;
									if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
									{
										LevelTile copyTile = new LevelTile();
										// The existing tile is copied and only its solid flags
										// change, so the tile graphic stays the same.
										copyTile.Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mPaintGridX, mPaintGridY));
										copyTile.mSolid = LevelTile.SolidEdges.All;
										mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, paintGridX, paintGridY, mCurrentLayer, copyTile));
									}
								}
							}
						}
						if (mMouse.RButtonHeld)
						{
							int paintGridX = mouseWorldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
							int paintGridY = mouseWorldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
							if (mLevel.Grid.IsInGridWorld(mouseWorldX, mouseWorldY, mCurrentLayer))
							{
								if (mPaintGridX != paintGridX || mPaintGridY != paintGridY)
								{
									mPaintGridX = paintGridX;
									mPaintGridY = paintGridY;
									if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
									{
										LevelTile copyTile = new LevelTile();
										copyTile.Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mPaintGridX, mPaintGridY));
										copyTile.mSolid = LevelTile.SolidEdges.None;
										mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, paintGridX, paintGridY, mCurrentLayer, copyTile));
									}
								}
							}
						}

						if (mActionManager.OperationPending && !mMouse.RButtonHeld && !mMouse.LButtonHeld)
						{
							mActionManager.EndCurrentOperation();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Backspace deletes the selected entity as its own undoable operation. A left click cycles
		/// through the entities under the cursor, first one then the next. If none is found, the
		/// brush entity is placed there instead. A right click picks the brush entity up from the
		/// map.
		/// </summary>
		private void EditSprites(int MouseWorldX, int MouseWorldY, bool mousePosValid)
		{
			if (mControllers.KeyJustPressed(Key.Backspace))
			{
				if (mSelectedEntity != null)
				{
					mActionManager.StartNewOperation("Delete Entity");
					mActionManager.AddAction(new MapEditorActionDeleteEntity(mSelectedEntity, mCurrentLayer, mLevel));
					mActionManager.EndCurrentOperation();
					mSelectedEntity = null;
				}
			}
			if ((mMouse.LButtonJustPressed && !mControllers.KeyHeld(Key.Tab)) && mousePosValid)
			{
				if (mSelectedEntity == null)
				{
					mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
				}
				else
				{
					// When the cycle runs past the last entity under the cursor, this returns
					// null. The selection is then cleared, and the click places the brush entity
					// if there is one.
					mSelectedEntity = mLevel.Grid.Layer(mCurrentLayer).GetNextEntity(mSelectedEntity, MouseWorldX, MouseWorldY);
				}

				if (mSelectedEntity != null)
				{
					mClickX = mSelectedEntity.X;
					mClickY = mSelectedEntity.Y;
					// The offset is stored so the entity keeps its position relative to the cursor
					// while it is dragged, instead of jumping to the cursor.
					mPaintGridX = mSelectedEntity.X - MouseWorldX;
					mPaintGridY = mSelectedEntity.Y - MouseWorldY;
					mActionManager.StartNewOperation("Move entity");
					mBrushEntity = null;
				}
				else
				{
					if (mBrushEntity != null)
					{
						int x = MouseWorldX;
						int y = MouseWorldY;
						if (mControllers.KeyHeld(Key.G))
						{
							int width = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
							int height = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

							// G snaps to the nearest tile corner by adding half a tile before the
							// integer division. With 16 px tiles, x = 23 gives (23 + 8) / 16 = 1,
							// which is 16, and x = 25 gives 33 / 16 = 2, which is 32.
							int mx = (x + width / 2) / width;
							int my = (y + height / 2) / height;
							x = mx * width;
							y = my * height;
						}
						mActionManager.StartNewOperation("Create Entity");
						mActionManager.AddAction(new MapEditorActionCreateEntity(mBrushEntity.Type, 0, x, y, true, mCurrentLayer, mLevel));
						mActionManager.EndCurrentOperation();
					}
				}
			}

			// Holding G while no drag is under way snaps the selected entity in place. The change
			// is recorded only if the position actually moves.
			if (!(mMouse.LButtonHeld) && mControllers.KeyHeld(Key.G) && !mActionManager.OperationPending)
			{
				if (mSelectedEntity != null)
				{
					int prevPosX = mSelectedEntity.X;
					int prevPosY = mSelectedEntity.Y;
					int width = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					int height = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

					int mx = (mSelectedEntity.X + width / 2) / width;
					int my = (mSelectedEntity.Y + height / 2) / height;
					int newPosX = mx * width;
					int newPosY = my * height;

					if (newPosX != prevPosX || newPosY != prevPosY)
					{
						mActionManager.StartNewOperation("Snap Entity to grid");
						mActionManager.AddAction(new MapEditorActionMoveEntity(mSelectedEntity, newPosX, newPosY, mLevel));
						mActionManager.EndCurrentOperation();
					}
				}
			}

			// During a drag the entity is positioned directly every frame, snapped if G is held.
			// These moves bypass the action manager; the drag's end below records the move as one
			// action.
			if ((mMouse.LButtonHeld) && mousePosValid)
			{
				if (mSelectedEntity != null)
				{
					if (mControllers.KeyHeld(Key.G))
					{
						int width = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
						int height = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

						int mx = (MouseWorldX + mPaintGridX + width / 2) / width;
						int my = (MouseWorldY + mPaintGridY + height / 2) / height;

						mSelectedEntity.Position = new Vector(mx * width, my * height, 0);
					}
					else
					{
						mSelectedEntity.Position = new Vector(MouseWorldX + mPaintGridX, MouseWorldY + mPaintGridY, 0);
					}
				}
			}
			else
			{
				if (mActionManager.OperationPending)
				{
					if (mSelectedEntity != null)
					{
						// During the drag the entity was moved directly. Here it is put back at
						// its start position and the move is recorded as one action, so undo
						// returns it to where the drag began. A drag back to the start records
						// nothing.
						if (mClickX != MouseWorldX + mPaintGridX || mClickY != MouseWorldY + mPaintGridY)
						{
							mSelectedEntity.Position = new Vector(mClickX, mClickY, 0);
							mActionManager.AddAction(new MapEditorActionMoveEntity(mSelectedEntity, MouseWorldX + mPaintGridX, MouseWorldY + mPaintGridY, mLevel));
						}
						mActionManager.EndCurrentOperation();
					}
				}
			}

			// A right click that finds no entity under the cursor sets the brush to null.
			if ((mMouse.RButtonJustPressed) && mousePosValid)
			{
				mBrushEntity = mLevel.Grid.Layer(mCurrentLayer).GetFirstEntity(MouseWorldX, MouseWorldY);
			}
		}

		/// <summary>
		/// A left press opens the "Drawing tiles" operation. Setting the last cell to -10000 makes
		/// the first Held frame stamp even at cell (0,0). A right press instead records the anchor
		/// cell of a copy rectangle. Both need an initialised tile set on the current layer.
		/// </summary>
		private void MapClicked()
		{
			GridLayer drawLayer = mLevel.Grid.Layer(mCurrentLayer).Duplicate();

			if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
			{
				Rectangle viewPane = mLayerTabWindow.CurrentTab.ViewPane;
				Point origin = mCamera.GetWorldOrigin(viewPane.Size);
				Rectangle camRect = mCamera.GetScreenWindowInWorldCoords(viewPane.Size);
				int worldX = (int)((mMouse.X - viewPane.X) / mCamera.Zoom) + camRect.X;
				int worldY = (int)((mMouse.Y - viewPane.Y) / mCamera.Zoom) + camRect.Y;

				if (mMouse.LButtonJustPressed && !mActionManager.OperationPending)
				{
					mActionManager.StartNewOperation("Drawing tiles");
					mPaintGridX = -10000;
					mPaintGridY = -10000;
				}
				else if (mMouse.RButtonJustPressed && !mActionManager.OperationPending)
				{
					int gridX = worldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					int gridY = worldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
					mPaintGridX = gridX;
					mPaintGridY = gridY;
				}
			}
		}

		private void MapDragged()
		{
			if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
			{
				Rectangle viewPane = mLayerTabWindow.CurrentTab.ViewPane;
				Point origin = mCamera.GetWorldOrigin(viewPane.Size);
				Rectangle camRect = mCamera.GetScreenWindowInWorldCoords(viewPane.Size);
				int worldX = (int)((mMouse.X - viewPane.X) / mCamera.Zoom) + camRect.X;
				int worldY = (int)((mMouse.Y - viewPane.Y) / mCamera.Zoom) + camRect.Y;
				int gridX = worldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
				int gridY = worldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

				// The brush is stamped once per cell change, as one ModifyTile action for each
				// brush tile, and cells outside the layer are skipped. For example, a 2×2 brush at
				// cell (5,3) writes (5,3), (6,3), (5,4) and (6,4).
				if (mMouse.LButtonHeld && mActionManager.OperationPending)
				{
					if (mPaintGridX != gridX || mPaintGridY != gridY)
					{

						mPaintGridX = gridX;
						mPaintGridY = gridY;
						if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
						{
							for (int x = 0; x < mDrawLayer.Width; x++)
							{
								for (int y = 0; y < mDrawLayer.Height; y++)
								{
									if (mLevel.Grid.IsInGridTile(gridX + x, gridY + y, mCurrentLayer))
									{
										LevelTile tileData = mDrawLayer.GetTile(x, y);
										mActionManager.AddAction(new MapEditorActionModifyTile(mLevel, gridX + x, gridY + y, mCurrentLayer, tileData));
									}
								}
							}
						}
					}
				}
				// Copy selection only runs while no painting operation is open. The rectangle is
				// the inclusive span between the anchor and the current cell. For example, anchor
				// (4,2) and current (1,5) give X=1, W=4, Y=2, H=4.
				if (!mActionManager.OperationPending)
				{
					if (mMouse.RButtonHeld)
					{
						if (gridX >= mPaintGridX)
						{
							mCopyRect.X = mPaintGridX;
							mCopyRect.Width = (gridX - mPaintGridX) + 1;
						}
						else
						{
							mCopyRect.X = gridX;
							mCopyRect.Width = (mPaintGridX - gridX) + 1;
						}
						if (gridY >= mPaintGridY)
						{
							mCopyRect.Y = mPaintGridY;
							mCopyRect.Height = (gridY - mPaintGridY) + 1;
						}
						else
						{
							mCopyRect.Y = gridY;
							mCopyRect.Height = (mPaintGridY - gridY) + 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// This runs after every Tiles-mode contact message. The first time, the brush gets a
		/// "default" tile set. From then on the brush copies the current layer's tile set whenever
		/// the two differ, so the brush is drawn with that layer's tiles and tile size.
		/// </summary>
		private void MapUpdate()
		{
			if (mDrawLayer.TileSet == null)
			{
				mDrawLayer.LoadTileset("default");
			}

			if (mLevel.Grid.Layer(mCurrentLayer) != null && mLevel.Grid.Layer(mCurrentLayer).TileSet != null)
			{
				if (mLevel.Grid.Layer(mCurrentLayer).TileSet.DiffersFrom(mDrawLayer.TileSet))
				{
					mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
				}
			}
		}

		/// <summary>
		/// Brush transforms only take effect when no mouse button is held and the UI has not
		/// claimed the input. Shift+Z rotates anticlockwise, and Z alone rotates the other way.
		/// </summary>
		private void MapOver()
		{
			if (!mUIOverride)
			{
				if (!(mMouse.LButtonHeld || mMouse.RButtonHeld))
				{
					if (mControllers.KeyJustPressed(Key.Z))
					{
						bool anticlockwise = (mControllers.KeyHeld(Key.LeftShift) || mControllers.KeyHeld(Key.RightShift));
						mDrawLayer.Rotate(anticlockwise);
					}
					if (mControllers.KeyJustPressed(Key.X))
					{
						mDrawLayer.FlipX();
					}
					if (mControllers.KeyJustPressed(Key.Y))
					{
						mDrawLayer.FlipY();
					}
				}
			}
		}

		/// <summary>
		/// Releasing the left button closes the painting operation. Once the right button is up and
		/// no operation is open, a waiting copy rectangle is taken into the brush. The brush is
		/// resized to the rectangle, its tiles are set from the layer, and the rectangle is marked
		/// done again.
		/// </summary>
		private void MapReleased()
		{
			if (mActionManager.OperationPending && !mMouse.LButtonHeld)
			{
				mActionManager.EndCurrentOperation();
			}

			if (!mMouse.RButtonHeld && !mActionManager.OperationPending)
			{
				if (mCopyRect.X > -1)
				{
					// A width or height below 1 is turned positive by moving the origin and
					// negating the extent. MapDragged itself always produces an extent of at least
					// 1.
					if (mCopyRect.Width < 1)
					{
						mCopyRect.X -= mCopyRect.Width;
						mCopyRect.Width = -(mCopyRect.Width);
					}
					if (mCopyRect.Height < 1)
					{
						mCopyRect.Y -= mCopyRect.Height;
						mCopyRect.Height = -(mCopyRect.Height);
					}
					mDrawLayer.SetSize(mCopyRect.Width, mCopyRect.Height);
					for (int x = 0; x < mCopyRect.Width; x++)
					{
						for (int y = 0; y < mCopyRect.Height; y++)
						{
							mDrawLayer.GetTile(x, y).Set(mLevel.Grid.Layer(mCurrentLayer).GetTile(mCopyRect.X + x, mCopyRect.Y + y));
						}
					}
					mCopyRect.X = -1;
					mCopyRect.Y = -1;
				}
			}
		}

		/// <summary>
		/// Because Reset runs first, the undo history is cleared and the selection dropped even
		/// when the load then fails. A failure is shown in an error window.
		/// </summary>
		private void LoadMap(String fileToLoad)
		{
			try
			{
				Reset();
				mLevel.Load(fileToLoad);
				mLevel.LoadResources();
				OnMapLoad();
			}
			catch (Exception ex)
			{
				ErrorWindow(ex);
			}
		}

		private void OnButtonDepressed(ButtonID button)
		{
			// Opens a dialog, records a layer edit, or switches mode, depending on which toolbox
			// button was released.
			string path;
			string mask;

			switch (button)
			{
				case ButtonID.LoadMap:
					path = "resources/levels";
					mask = "*.xml";
					CreateFileDialog(path, mask, MapEditorFileDialogOperations.LoadMap);
					break;
				case ButtonID.SaveMap:
					path = "resources/levels";
					mask = "*.xml";
					CreateFileDialog(path, mask, MapEditorFileDialogOperations.SaveMap);
					break;
				case ButtonID.LoadTileset:
					path = "resources/bitmaps/tilesets";
					mask = "*.tileset";
					CreateFileDialog(path, mask, MapEditorFileDialogOperations.LoadTileSet);
					break;
				case ButtonID.TilesetBitmap:
					path = "resources/bitmaps/tilesets";
					mask = "*.*";
					CreateFileDialog(path, mask, MapEditorFileDialogOperations.NewTileSet);
					break;
				case ButtonID.TileSize:
					// On the "All" tab the view moves to tab 1. Both tabs map to the top-most
					// layer, so mCurrentLayer already points at the layer the dialog edits. The
					// handlers below expect the result as data2 holding the layer index and
					// dataObject holding a boxed Size.
					int currentTab = mLayerTabWindow.CurrentTabIndex;
					if (currentTab == 0)
					{
						mLayerTabWindow.CurrentTabIndex = 1;
					}
					TileSizeDialogInitData tsdInitData = new TileSizeDialogInitData();
					tsdInitData.LayerIndex = mCurrentLayer;
					tsdInitData.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
					tsdInitData.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
					int width = 200;
					int height = 120;
					TileSizeDialog tsd = new TileSizeDialog(mUI, new Rectangle(Video.Screen.Width / 2 - width / 2, Video.Screen.Height / 2 - height / 2, width, height), tsdInitData);
					mUI.AddWindow(tsd);
					break;
				case ButtonID.SetLayerSize:
					currentTab = mLayerTabWindow.CurrentTabIndex;
					if (currentTab == 0)
					{
						mLayerTabWindow.CurrentTabIndex = 1;
					}
					LayerPropertiesDialogInitData lpInitData = new LayerPropertiesDialogInitData();
					lpInitData.LayerIndex = mCurrentLayer;
					lpInitData.CurrentWidth = mLevel.Grid.Layer(mCurrentLayer).Width;
					lpInitData.CurrentHeight = mLevel.Grid.Layer(mCurrentLayer).Height;
					width = 200;
					height = 120;
					LayerPropertiesDialog lp = new LayerPropertiesDialog(mUI, new Rectangle(Video.Screen.Width / 2 - width / 2, Video.Screen.Height / 2 - height / 2, width, height), lpInitData);
					mUI.AddWindow(lp);
					break;
				case ButtonID.SaveTileset:
					path = "resources/bitmaps/tilesets";
					mask = "*.tileset";
					CreateFileDialog(path, mask, MapEditorFileDialogOperations.SaveTileSet);
					break;

				// Adding a layer is recorded as an undoable operation, and the tabs are then
				// rebuilt so the new layer gets a tab.
				case ButtonID.NewLayer:
					{
						// Create the new layer action
						mActionManager.StartNewOperation("New Layer");
						mActionManager.AddAction(new MapEditorActionNewLayer(mLevel));
						mActionManager.EndCurrentOperation();
						OnNewLayer();
					}
					break;
				// The "All" tab is ignored here. Otherwise the layer is removed through an
				// undoable action, and the index is pulled back if it now points past the last
				// layer.
				case ButtonID.DeleteLayer:
					{
						currentTab = mLayerTabWindow.CurrentTabIndex;

						// indexing is backwards on layers compared to tabs
						if (currentTab == 0)
						{
							// already editing the combined tab!
						}
						else
						{
							if (mLevel.Grid.Layer(mCurrentLayer) != null)
							{
								mActionManager.StartNewOperation("Delete layer");
								mActionManager.AddAction(new MapEditorActionDeleteLayer(mLevel, mLevel.Grid.Layer(mCurrentLayer), mCurrentLayer));
								mActionManager.EndCurrentOperation();
								if (mCurrentLayer >= mLevel.Grid.NumLayers && mCurrentLayer > 0)
									mCurrentLayer--;
							}
							OnDeleteLayer();
						}
					}
					break;
				case ButtonID.LayerDown:
					{
						currentTab = mLayerTabWindow.CurrentTabIndex;
						if (currentTab == 0)
						{
							// already editing the combined tab!
						}
						else
						{
							// Swapping layers is done directly on the grid, so it is not recorded
							// in the undo history.
							mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer - 1);
							ResetTabPane();
						}
					}
					break;
				case ButtonID.LayerUp:
					{
						currentTab = mLayerTabWindow.CurrentTabIndex;
						if (currentTab == 0)
						{
							// already editing the combined tab!
						}
						else
						{
							mLevel.Grid.SwapLayers(mCurrentLayer, mCurrentLayer + 1);
							ResetTabPane();
						}
					}
					break;
				// The tile palette is shown only if the entity palette was visible. The palette's
				// visibility therefore carries over between modes, and the entity palette is
				// hidden either way.
				case ButtonID.PaintTiles:
					{
						mMapMode = MapModeType.Tiles;
						if (!(mSpriteDisplay.Hidden))
							mTileDisplay.Show();
						mSpriteDisplay.Hide();
					}
					break;
				// Only the mode changes here; both palettes keep their visibility.
				case ButtonID.PaintCollision:
					{
						mMapMode = MapModeType.Collision;
					}
					break;
				case ButtonID.EditTileset:
					// The tile set window's collision mode sets and clears tile set edges.
					mTileDisplay.Show();
					mTileDisplay.ReceiveMessage(null, MessageType.User, (int)MapEditorTileSetWindow.TileSetWindowMessages.CollisionOn, 0, null);
					break;
				// This is the mirror of PaintTiles: the entity palette takes over the tile
				// palette's visibility.
				case ButtonID.EditSprites:
					{
						mMapMode = MapModeType.Sprites;
						if (!(mTileDisplay.Hidden))
							mSpriteDisplay.Show();
						mTileDisplay.Hide();
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Only one file dialog can be open at a time, because the window name is fixed and a
		/// second request returns early. The chosen path comes back as a User message with data1
		/// FileDialog, data2 the operation and the path string as dataObject.
		/// </summary>
		private void CreateFileDialog(string path, string mask, MapEditorFileDialogOperations operation)
		{
			string windowName = "FileDialog";
			if (mUI.ContainsWindow(windowName))
			{
				return;
			}

			FileDialogInitData winInitData = new FileDialogInitData();
			winInitData.AlwaysOnTop = true;
			winInitData.BasePath = path;
			winInitData.CloseButton = true;
			winInitData.FileMask = mask;
			winInitData.Moveable = true;
			winInitData.Resizeable = false;
			winInitData.Title = "Files";
			winInitData.Name = windowName;
			winInitData.Message = MessageType.User;
			winInitData.MessageData1 = (int)MapEditorMessages.FileDialog;
			winInitData.MessageData2 = (int)operation;

			int width = 250;
			FileDialog fd = new FileDialog(mUI, new Rectangle(Video.Screen.Width / 2 - width / 2, 100, width, 350), winInitData);
			mUI.AddWindow(fd);
		}

		/// <summary>
		/// The UI is drawn first. Then the hovered widget's tooltip is drawn 24 px below and to the
		/// right of the mouse, pulled back inside the right and bottom screen edges. For example,
		/// on an 800 px screen with the mouse at x = 700 and a 150 px tooltip, X starts at 724 with
		/// its right edge at 874, so X becomes 650.
		/// </summary>
		public void Draw()
		{
			mUI.Draw(new Point(0, 0), Color.White);

			if (mUI.TooltipWidget != null)
			{
				String tooltipString = mUI.TooltipWidget.Tooltip;
				if (tooltipString != null)
				{
					int tooltipWidth = mUI.Font.GetStringWidth(tooltipString);
					Rectangle tooltipRect = new Rectangle(mMouse.X + 24, mMouse.Y + 24, tooltipWidth, mUI.Font.LineHeight);
					if (tooltipRect.Right > Video.Screen.Rectangle.Right)
					{
						tooltipRect.X = tooltipRect.X - (tooltipRect.Right - Video.Screen.Rectangle.Right);
					}
					if (tooltipRect.Bottom > Video.Screen.Rectangle.Bottom)
					{
						tooltipRect.Y = tooltipRect.Y - (tooltipRect.Bottom - Video.Screen.Rectangle.Bottom);
					}
					mTooltipBox.Draw(tooltipRect, Color.FromArgb(192, 192, 192, 192));
					mUI.Font.PrintString(tooltipString, tooltipRect.X, tooltipRect.Y, Color.White, true);
				}
			}
		}

		/// <summary>
		/// This runs when a DrawOntoMap message arrives. It draws the overlays for the current
		/// mode: the selection outline and brush entity in Sprites mode, and the copy rectangle or
		/// brush preview in Tiles mode. Any exception goes to an error window.
		/// </summary>
		private void DrawOntoMap()
		{
			try
			{
				int screenX = 0;
				int screenY = 0;

				Rectangle viewPane = mLayerTabWindow.CurrentTab.ViewPane;
				Point origin = mCamera.GetWorldOrigin(viewPane.Size);
				Rectangle camRect = mCamera.GetScreenWindowInWorldCoords(viewPane.Size);
				int worldX = (int)((mMouse.X - viewPane.X) / mCamera.Zoom) + camRect.X;
				int worldY = (int)((mMouse.Y - viewPane.Y) / mCamera.Zoom) + camRect.Y;

				switch (mMapMode)
				{
					case MapModeType.Sprites:
						if (mControllers.KeyHeld(Key.Tab))
						{
						}

						if (mSelectedEntity != null)
						{
							Rectangle r = mSelectedEntity.Box();
							// A world box is moved to the screen by scaling it by zoom, then
							// adding the camera's world origin and the pane offset.
							r.X = (int)(r.X * mCamera.Zoom);
							r.Y = (int)(r.Y * mCamera.Zoom);
							r.X += origin.X;
							r.Y += origin.Y;
							r.X += viewPane.X;
							r.Y += viewPane.Y;
							r.Width = (int)(r.Width * mCamera.Zoom);
							r.Height = (int)(r.Height * mCamera.Zoom);
							VectorRenderer.DrawRectNow(r, Color.White);
							// The second rectangle is inset by one pixel, giving the selection a 2
							// px outline.
							r.X += 1;
							r.Y += 1;
							r.Width -= 2;
							r.Height -= 2;
							VectorRenderer.DrawRectNow(r, Color.White);
						}
						if (mBrushEntity != null)
						{
							screenX = mMouse.X;
							screenY = mMouse.Y;
							if (mControllers.KeyHeld(Key.G))
							{
								int width = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
								int height = mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;
								// Snaps the brush preview in world coordinates, as the placement
								// code does, and shows it on the screen from there.
								int mx = (worldX + width / 2) / width;
								int my = (worldY + height / 2) / height;
								screenX = viewPane.X + origin.X + (int)(mx * width * mCamera.Zoom);
								screenY = viewPane.Y + origin.Y + (int)(my * height * mCamera.Zoom);
							}
							mBrushEntity.Draw(screenX, screenY, mCamera.Zoom, Color.FromArgb(255, 255, 255, 255));
						}
						break;

					case MapModeType.Tiles:
						// Holding Tab hides the tile overlay.
						if (!(mControllers.KeyHeld(Key.Tab)) && mLevel.Grid.Layer(mCurrentLayer) != null)
						{
							if (mLevel.Grid.Layer(mCurrentLayer).TileSet != null && mLevel.Grid.Layer(mCurrentLayer).TileSet.Initialised)
							{
								int gridX = worldX / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth;
								int gridY = worldY / mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight;

								if (mMouse.RButtonHeld)
								{
									screenX = viewPane.X + origin.X + (int)(mCopyRect.X * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
									screenY = viewPane.Y + origin.Y + (int)(mCopyRect.Y * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);

									VectorRenderer.DrawRectNow(new Rectangle(screenX, screenY, (int)(mCopyRect.Width * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom), (int)(mCopyRect.Height * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom)), Color.FromArgb(255, 255, 255, 255));
								}
								else
								{
									// For example, cell (3,2) with 16 px tiles at zoom 2 is drawn
									// at (96,64) past the pane and camera origin. The outline
									// covers the brush size times tile size times zoom.
									screenX = viewPane.X + origin.X + (int)(gridX * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom);
									screenY = viewPane.Y + origin.Y + (int)(gridY * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom);
									mDrawLayer.Draw(viewPane, new Point(screenX, screenY), mCamera.Zoom, Color.White, mDrawCollision);

									VectorRenderer.DrawRectNow(new Rectangle(screenX, screenY, (int)(mDrawLayer.Width * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileWidth * mCamera.Zoom), (int)(mDrawLayer.Height * mLevel.Grid.Layer(mCurrentLayer).TileSet.TileHeight * mCamera.Zoom)), Color.FromArgb(255, 255, 255, 255));
								}
							}
						}
						break;
				}

				DrawInstructions();
			}
			catch (Exception ex)
			{
				ErrorWindow(ex);
			}
		}

		/// <summary>
		/// The method has no body, so the call at the end of DrawOntoMap draws nothing.
		/// </summary>
		private void DrawInstructions()
		{
		}

		private void MessageBox(string message)
		{
			MessageWindow("A message to you!", message);
		}

		/// <summary>
		/// This is false whenever the UI claimed the input this frame.
		/// </summary>
		private bool CanDrawToMap
		{
			get
			{
				if (mUIOverride) return false;
				return true;
			}
		}

		/// <summary>
		/// data1 selects the MapEditorMessages kind, data2 carries a sub-kind or a value, and
		/// dataObject carries the payload: a path string, a Rectangle, a Size or an Entity. Window
		/// drag start and end messages are accepted and ignored.
		/// </summary>
		public void MessageHandler(Jalromex.UI.Widget sender, MessageType messageType, int data1, int data2, object dataObject)
		{
			switch (messageType)
			{
				case MessageType.User:
					{
						switch ((MapEditorMessages)data1)
						{
							case MapEditorMessages.ButtonDepressed:
								OnButtonDepressed((ButtonID)data2);
								break;
							case MapEditorMessages.DrawOntoMap:
								DrawOntoMap();
								break;
							case MapEditorMessages.FileDialog:
								{
									switch ((MapEditorFileDialogOperations)data2)
									{
										case MapEditorFileDialogOperations.LoadMap:
											LoadMap((String)dataObject);
											break;
										case MapEditorFileDialogOperations.SaveMap:
											SaveMap((String)dataObject);
											break;
										case MapEditorFileDialogOperations.LoadTileSet:
											// All three tile set operations act on the tile set of
											// the current layer. A new tile set is cut from the
											// chosen image into 16×16 tiles.
											mLevel.Grid.Layer(mCurrentLayer).TileSet.Load((String)dataObject);
											break;
										case MapEditorFileDialogOperations.NewTileSet:
											mLevel.Grid.Layer(mCurrentLayer).TileSet.CreateFromTexture((String)dataObject, 16, 16);
											break;
										case MapEditorFileDialogOperations.SaveTileSet:
											mLevel.Grid.Layer(mCurrentLayer).TileSet.Save((String)dataObject);
											break;
									}
								}
								break;
							case MapEditorMessages.MapContact:
								HandleMapContactMessage(data2, dataObject);
								break;
							case MapEditorMessages.TileViewer:
								HandleTileSetWindowMessage(data2, dataObject);
								break;
							case MapEditorMessages.LayerSizeEdit:
								HandleLayerSizeEditMessage(data2, dataObject);
								break;
							case MapEditorMessages.SpriteViewer:
								mBrushEntity = (Entity)dataObject;
								break;
							case MapEditorMessages.TileSizeEdit:
								HandleTileSizeEditMessage(data2, dataObject);
								break;
						}
					}
					break;
				case MessageType.WindowDragStart:
					break;
				case MessageType.WindowDragEnd:
					break;
			}
		}

		/// <summary>
		/// The tile size change is undoable. Afterwards the brush copies the current layer's tile
		/// set, so the brush preview uses the new size straight away.
		/// </summary>
		private void HandleTileSizeEditMessage(int data2, object dataObject)
		{
			int width = ((Size)dataObject).Width;
			int height = ((Size)dataObject).Height;
			mActionManager.StartNewOperation("Modify tile size");
			mActionManager.AddAction(new MapEditorActionChangeTileSize(mLevel, data2, width, height));
			mActionManager.EndCurrentOperation();
			mDrawLayer.TileSet.CopyFrom(mLevel.Grid.Layer(mCurrentLayer).TileSet);
		}

		/// <summary>
		/// data2 is the layer index and dataObject is a boxed Size. The resize is recorded as a
		/// single undoable operation.
		/// </summary>
		private void HandleLayerSizeEditMessage(int data2, object dataObject)
		{
			int width = ((Size)dataObject).Width;
			int height = ((Size)dataObject).Height;
			mActionManager.StartNewOperation("Modify layer size");
			mActionManager.AddAction(new MapEditorActionResizeLayer(mLevel, data2, width, height));
			mActionManager.EndCurrentOperation();
		}

		private void HandleTileSetWindowMessage(int data2, object dataObject)
		{
			switch ((MapTileSetWindowMessages)data2)
			{
				case MapTileSetWindowMessages.GrabTiles:
					// The rectangle is in tile set cells, and an X of -1 means nothing was
					// selected. Entries are read row-major. For example, in a tile set 8 tiles
					// wide, the rectangle (2,1,2,1) fills the brush with entries 10 and 11.
					if (dataObject != null)
					{
						Rectangle r = (Rectangle)dataObject;
						if (r.X > -1)
						{
							mDrawLayer.SetSize(r.Width, r.Height);
							for (int x = 0; x < r.Width; x++)
							{
								for (int y = 0; y < r.Height; y++)
								{
									mDrawLayer.GetTile(x, y).Set(mLevel.Grid.Layer(mCurrentLayer).TileSet.GetTileData((r.Y + y) * mLevel.Grid.Layer(mCurrentLayer).TileSet.Width + (r.X + x)));
								}
							}
						}
					}
					break;
				// The start and end messages bracket a stroke, so all Set and Unset actions in
				// between undo together.
				case MapTileSetWindowMessages.CollisionDrawingStart:
					mActionManager.StartNewOperation("Editing tileset collision");
					break;
				case MapTileSetWindowMessages.CollisionDrawingEnd:
					mActionManager.EndCurrentOperation();
					break;
				case MapTileSetWindowMessages.SetCollision:
					TileViewerSetCollision(dataObject, true);
					break;
				case MapTileSetWindowMessages.UnsetCollision:
					TileViewerSetCollision(dataObject, false);
					break;
			}
		}

		/// <summary>
		/// dataObject packs the tile set cell into Location and the pixel position inside that tile
		/// into Size. The tile is split by its two diagonals to decide which edge was hit. With
		/// TileWidth 16: (12,3) gives Top, (14,10) gives Right, (2,9) gives Left and (8,14) gives
		/// Bottom. The anti-diagonal uses TileWidth only.
		/// </summary>
		private void TileViewerSetCollision(object dataObject, bool set)
		{
			GridLayer layer = mLevel.Grid.Layer(mCurrentLayer);
			TileSet tileSet = layer.TileSet;
			Rectangle tileInfo = (Rectangle)dataObject;
			Point tileCoords = tileInfo.Location;
			Point edgeCoords = new Point(tileInfo.Size);
			int tileIndex = tileCoords.Y * tileSet.Width + tileCoords.X;
			Jalromex.World.LevelTile tileData = tileSet.GetTileData(tileIndex);
			Jalromex.World.LevelTile.SolidEdges edge = Jalromex.World.LevelTile.SolidEdges.None;
			// work out which edge we're on
			if (edgeCoords.X > edgeCoords.Y)
			{
				// top or right
				if (edgeCoords.Y < tileSet.TileWidth - edgeCoords.X)
				{
					edge = Jalromex.World.LevelTile.SolidEdges.Top;
				}
				else
				{
					edge = Jalromex.World.LevelTile.SolidEdges.Right;
				}
			}
			else
			{
				// bottom or left
				if (edgeCoords.Y < tileSet.TileWidth - edgeCoords.X)
				{
					edge = Jalromex.World.LevelTile.SolidEdges.Left;
				}
				else
				{
					edge = Jalromex.World.LevelTile.SolidEdges.Bottom;
				}
			}

			// An action is added only when the edge's state would actually change. A stroke
			// passing over an edge that is already set therefore adds nothing.
			if ((set && (tileData.mSolid & edge) == 0) || (!(set) && (tileData.mSolid & edge) != 0))
			{
				Jalromex.World.LevelTile copyTile = new Jalromex.World.LevelTile();
				copyTile.Set(tileData);
				if (set)
				{
					copyTile.mSolid = tileData.mSolid | edge;
				}
				else
				{
					copyTile.mSolid = (Jalromex.World.LevelTile.SolidEdges)((int)tileData.mSolid & ~(int)edge);
				}
				mActionManager.AddAction(new MapEditorActionModifyTilesetData(tileSet, tileCoords.X, tileCoords.Y, copyTile, mLevel));
				// The tile set entry's solid flags are copied onto every map tile and brush tile
				// with the same tile index. These writes go straight to the tiles and are not part
				// of the undoable action.
				ToggleCollisionUpdateLayerTiles(layer, tileData.mIndex, tileData.mSolid);
				ToggleCollisionUpdateLayerTiles(mDrawLayer, tileData.mIndex, tileData.mSolid);
			}
		}

		/// <summary>
		/// Scans every cell of the layer, setting the solid flags of each tile whose index matches.
		/// </summary>
		private void ToggleCollisionUpdateLayerTiles(GridLayer layer, int index, Jalromex.World.LevelTile.SolidEdges solid)
		{
			// update all tiles from the current tileset on the current layer
			for (int x = 0; x < layer.Width; x++)
			{
				for (int y = 0; y < layer.Height; y++)
				{
					if (layer.GetTile(x, y).mIndex == index)
					{
						layer.GetTile(x, y).mSolid = solid;
					}
				}
			}
		}

		/// <summary>
		/// Collision mode ignores the contact kind and runs the collision painter. Tiles mode
		/// dispatches on the kind and then calls MapUpdate after every message. Sprites mode
		/// converts the mouse to world space and always treats the position as valid.
		/// </summary>
		private void HandleMapContactMessage(int data2, object dataObject)
		{
			switch (mMapMode)
			{
				case MapModeType.Collision:
					OnButtonUpdate(ButtonID.PaintCollision);
					break;
				case MapModeType.Tiles:
					switch ((MapContactMessages)data2)
					{
						case MapContactMessages.Held:
							MapDragged();
							break;
						case MapContactMessages.Over:
							MapOver();
							break;
						case MapContactMessages.Pressed:
							MapClicked();
							break;
						case MapContactMessages.Released:
							MapReleased();
							break;
					}
					MapUpdate();
					break;
				case MapModeType.Sprites:
					Rectangle rect = mLayerTabWindow.CurrentTab.ViewPane;
					Point origin = mCamera.GetWorldOrigin(rect.Size);
					Rectangle camRect = mCamera.GetScreenWindowInWorldCoords(rect.Size);
					int mouseWorldX = (int)((mMouse.X - rect.X) / mCamera.Zoom) + camRect.X;
					int mouseWorldY = (int)((mMouse.Y - rect.Y) / mCamera.Zoom) + camRect.Y;
					EditSprites(mouseWorldX, mouseWorldY, true);
					break;
			}
		}

		/// <summary>
		/// The level file is written first, then each layer's tile set with its own Save. An
		/// exception stops the loop at that layer and is shown in an error window.
		/// </summary>
		private void SaveMap(String dataString)
		{
			try
			{
				mLevel.Save(dataString);
				for (int i = 0; i < mLevel.Grid.NumLayers; i++)
				{
					mLevel.Grid.Layer(i).TileSet.Save();
				}
			}
			catch (Exception e)
			{
				ErrorWindow(e);
			}
		}

		private void OnNewLayer()
		{
			ResetTabPane();
		}
		private void OnDeleteLayer()
		{
			ResetTabPane();
		}
		private void OnMapLoad()
		{
			ResetTabPane();
		}

		/// <summary>
		/// The tab width is the inner width divided by the number of layers plus one, clamped to
		/// the range 16 to 100. For example, an 800 px window with a 3 px border and 3 layers gives
		/// 794 / 4 = 198, clamped to 100. With no layers the window is left with no tabs.
		/// </summary>
		private void ResetTabPane()
		{
			int currentTab = mLayerTabWindow.CurrentTabIndex;

			int numLayers = mLevel.Grid.NumLayers;
			int tabWidth = (mLayerTabWindow.Width - 2 * mUI.BaseWindowImage.Border) / (numLayers + 1);
			if (tabWidth < 16) tabWidth = 16;
			if (tabWidth > 100) tabWidth = 100;

			mLayerTabWindow.Clear();

			if (numLayers > 0)
			{
				// Add a tab for each layer, plus a 'combined' tab
				for (int i = numLayers - 1; i >= 0; i--)
				{
					TabPaneInitData tabInitData = new TabPaneInitData();
					tabInitData.Name = String.Format("LayerTabPane{0}", i);
					tabInitData.TabWidth = tabWidth;
					tabInitData.Title = String.Format("Layer {0}", i);
					tabInitData.Tooltip = String.Format("Show layer {0}", i);

					// Each pane gets the level, the camera, its layer index (-1 for "All") and
					// this editor.
					MapEditorTabPane tabPane = new MapEditorTabPane(mUI, new Rectangle(2, mUI.Font.LineHeight * 2 + 6, mLayerTabWindow.Width - 4, mLayerTabWindow.Height - 32), tabInitData, mLevel, mCamera, i, this);
					mLayerTabWindow.AddTab(tabPane);
				}
				TabPaneInitData allTabInitData = new TabPaneInitData();
				allTabInitData.Name = "LayerTabPaneAll";
				allTabInitData.TabWidth = tabWidth;
				allTabInitData.Title = "All";
				allTabInitData.Tooltip = "Show all layers";

				MapEditorTabPane allTabPane = new MapEditorTabPane(mUI, new Rectangle(2, mUI.Font.LineHeight * 2 + 6, mLayerTabWindow.Width - 4, mLayerTabWindow.Height - 32), allTabInitData, mLevel, mCamera, -1, this);
				mLayerTabWindow.InsertTab(allTabPane, 0, true);
			}
		}

		/// <summary>
		/// Builds a centred 400×150 window containing a 10 px close button inside the top-right
		/// border, with the text filling the space below the title line. The window is handed to
		/// AddWindowDeferred rather than AddWindow.
		/// </summary>
		private void MessageWindow(String title, String message)
		{
			int width = 400;
			WindowInitData winInitData = new WindowInitData();
			winInitData.AlwaysOnTop = true;
			winInitData.Moveable = true;
			winInitData.Name = "ErrorWindow";
			winInitData.Resizeable = true;
			winInitData.Title = title;
			Window errWindow = new Window(mUI, new Rectangle(Video.Screen.Width / 2 - width / 2, Video.Screen.Height / 2 - 75, width, 150), winInitData);

			ButtonInitData bInitData = new ButtonInitData();
			bInitData.OnReleasedMessage = MessageType.Close;
			bInitData.Parent = errWindow;
			bInitData.Name = "CloseWindow";
			bInitData.Tooltip = "Close";

			int w = 10;
			Button closeButton = new Button(mUI, new Rectangle(errWindow.Width - mUI.BaseWindowImage.Border - w, mUI.BaseWindowImage.Border, w, w), bInitData);
			errWindow.AddWidget(closeButton);

			TextWidgetInitData tInitData = new TextWidgetInitData();
			tInitData.Name = "Text";
			tInitData.FillWindow = true;
			TextWidget msg = new TextWidget(mUI, new Rectangle(mUI.BaseWindowImage.Border, mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4, errWindow.Width - mUI.BaseWindowImage.Border * 2, errWindow.Height - (mUI.BaseWindowImage.Border + mUI.Font.LineHeight + 4)), tInitData);
			msg.AddString(message);
			errWindow.AddWidget(msg);

			mUI.AddWindowDeferred(errWindow);
		}

		/// <summary>
		/// Joins the whole exception chain with newlines. For example, an outer message "A" with
		/// inner "B" gives "A\nB".
		/// </summary>
		private void ErrorWindow(Exception e)
		{
			string error = e.Message;
			Exception inner = e.InnerException;
			while (inner != null)
			{
				error += "\n";
				error += inner.Message;
				inner = inner.InnerException;
			}
			MessageWindow("Editor error:", error);
		}
	}
}
