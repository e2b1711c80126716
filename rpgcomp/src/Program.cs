/*
 * Runs a small dungeon game on SDL with OpenGL drawing. Main builds the single Program instance:
 * its constructor opens a 640x480 window, and Go loads the font, tile set, level, sounds and UI
 * before handing control to the SDL event loop at 60 ticks per second. Each tick reads the
 * keyboard, handles global keys, and then draws the title menu, advances and draws play, or runs
 * the animation editor, depending on a three-value state. Floors are generated RPGLevel objects
 * kept in a list; stairs move an index and reapply that floor to one shared Level whose layer 0
 * holds the entities. Enemies, gold and the player are static so the entity factory can reach
 * them, and gold and hit effects are pooled and reused through their Active flag.
 */
using System;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Editors;
using Jalromex.Input;
using Jalromex.UI;
using Jalromex.World;
using SdlDotNet;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Audio;
using Tao.OpenGl;
using System.Drawing;

namespace rpgcomp
{
    class Program : Jalromex.Program
    {
        /// <summary>
        /// Shared random source, used here to place blocks on each floor and to decide when coin
        /// splitting stops early.
        /// </summary>
        public static Random mRandom = new Random();

        /// <summary>
        /// Updated once at the start of OnTick, before any key checks, so ProcessKeys, the menu and
        /// the game-over prompt all see the same frame's key state.
        /// </summary>
        private static KeyboardStateRecorder mKeyboard = new KeyboardStateRecorder();
        public KeyboardStateRecorder Keyboard
        {
            get
            {
                return mKeyboard;
            }
        }
        /// <summary>
        /// Set by the entity factory each time it creates a player; the factory deactivates the
        /// previous player and unregisters it from collision first.
        /// </summary>
        private static Player mPlayer = null;
        public static Player Player
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }

        /// <summary>
        /// Pool of gold pickups. In this file entries are only added, then made inactive by
        /// LevelCleanup and reused by NewCollectible.
        /// </summary>
        public static List<Collectable> mGold = new List<Collectable>();
        
        /// <summary>
        /// EditAnims is entered and left with F1; Menu is the title screen and Game is normal play.
        /// </summary>
        private enum State { Menu, Game, EditAnims }
        /// <summary>
        /// Seconds left in the death countdown; a value of zero or below means no countdown is
        /// running. GameOver sets it to 7 and GameUpdate counts it down.
        /// </summary>
        private float mGameOver = 0;

        private State mState = State.Menu;

        /// <summary>
        /// Set once in Main and read through Instance.
        /// </summary>
        private static Program mInstance = null;
        public static Program Instance
        {
            get { return mInstance; }
        }

        [STAThread]
        public static void Main()
        {
            // The constructor opens the window; Go then loads resources and blocks inside the
            // event loop until the application quits.
            mInstance = new Program();
            mInstance.Go();
        }

        // sound
        private bool mPlaySounds = true;
        /// <summary>
        /// Indexed by PlaySound in the order LoadSounds adds the files, so index 0 is the fanfare
        /// played when a game starts.
        /// </summary>
        public List<Sound> mSounds = new List<Sound>();

        // info
        private string mTitle = "Generic Slash: Dismal Depths";
        /// <summary>
        /// Shown centred in a box over the play area while the death countdown runs.
        /// </summary>
        public string mDeadText = "You have died.";

        // ui
        private GraphicBox mBox = null;

        // entities
        public static List<Enemy> mEnemies = new List<Enemy>();
        /// <summary>
        /// Enemies waiting to leave mEnemies. GameUpdate removes them after drawing and then clears
        /// this list, so mEnemies is not changed while LevelCleanup iterates it.
        /// </summary>
        public static List<Enemy> mRemoveEnemies = new List<Enemy>();
        /// <summary>
        /// Pool of hit effects, reused through their Active flag by NewHitEffect.
        /// </summary>
        public List<HitEffect> mHitEffects = new List<HitEffect>();
        /// <summary>
        /// The one factory for every entity; its DynamicCollision gains each created entity and
        /// loses the old player when a new player is made.
        /// </summary>
        public RPGEntityFactory mEntityFactory = new RPGEntityFactory(new Jalromex.Entities.DynamicCollision());

        // building a level
        private int mWidth = 10;
        /// <summary>
        /// Floor size in tiles. CreateLevel gives the grid layers one extra row (10 x 11), and
        /// AddNewLevel uses mHeight to bound the rows it blocks.
        /// </summary>
        private int mHeight = 10;
        /// <summary>
        /// Zero-based index of the current floor in mLevels; the side panel shows it plus one as
        /// Depth.
        /// </summary>
        public int mDungeonLevel = 0;

        // level stuff
        public Level mLevel = null;
        private TileSet mTileSet = null;

        // anim editor
        private AnimationEditor mAnimEditor = new AnimationEditor();

		// opengl
		private bool mQuit = false;

        // others
        private BitmapFont mDebugFont = null;
        /// <summary>
        /// Loaded from the same font file as the debug font; used here for the side panel and the
        /// death message.
        /// </summary>
        public BitmapFont mHitNumbersFont = null;
        public HitNumbers mHitNumbers = new HitNumbers();

        // level
        public List<RPGLevel> mLevels = new List<RPGLevel>();
        /// <summary>
        /// Placed on each floor by LoadLevel through Apply and polled each game tick through
        /// CheckDown and CheckUp.
        /// </summary>
        public Stairs mStairs = new Stairs();

        /// <summary>
        /// The 640-pixel width is why the menu centres text on x = 320 and the side panel starts at
        /// x = 480.
        /// </summary>
        public Program()
        {
            Video.SetVideoMode(640, 480, 32, false, true, false, true, true);
            Video.WindowCaption = mTitle;

        }

        /// <summary>
        /// Setting mQuit makes OnTick skip all work on any tick that still arrives after the quit
        /// event.
        /// </summary>
        private void Quit(object sender, QuitEventArgs e)
        {
            mQuit = true;
            Events.QuitApplication();
        }

        /// <summary>
        /// Used only when resources fail to load, so the event loop has a tick handler while it
        /// shows the error caption.
        /// </summary>
        static public void OnTickErrorNothing(object sender, TickEventArgs args) { }

        public void Go()
        {
            try
            {
                // Called before anything else loads; the sound paths later prefix
                // Program.DataPath.
                Program.SetupDataPath("resources/fonts/debugfont.fnt");

                mDebugFont = new BitmapFont("resources/fonts/debugfont.fnt");
                Jalromex.Debugging.DebugText.Init(mDebugFont);

                mHitNumbersFont = new BitmapFont("resources/fonts/debugfont.fnt");
            }
            catch (System.Exception e)
            {
                // If the font cannot load, the error is shown in the window caption and an empty
                // tick handler keeps the event loop running, so the window stays open until it is
                // closed.
                Video.WindowCaption = "ERROR: resources not found (" + e.Message + ")";
                Events.Tick += new EventHandler<TickEventArgs>(OnTickErrorNothing);
                Events.Quit += new EventHandler<QuitEventArgs>(this.Quit);
                Events.Run();
                return;
            }

            // CreateTileSet must run first, because CreateLevel gives mTileSet to both grid
            // layers, and the player below is created into layer 0 of the level built here.
            CreateTileSet();
            CreateLevel();
            LoadSounds();

            // create ui
            mBox = new GraphicBox("resources/bitmaps/ui/barwindow.png", 16);

            // create player
            mEntityFactory.CreateEntity((int)RPGEntityFactory.EntityTypes.Player, 48, 72, true, mLevel.Grid.Layer(0));

            // create anim editor stuff
            mAnimEditor.LoadResources();

            SdlDotNet.OpenGl.SurfaceGl.Mode2D = true;
            // Light blue clear colour, applied by the glClear at the start of each tick.
            Gl.glClearColor(0.4f, 0.6f, 0.9f, 1.0f);

            Events.Quit += new EventHandler<QuitEventArgs>(this.Quit);
            Events.Tick += new EventHandler<TickEventArgs>(OnTick);

            Events.Fps = 60;
            // Blocks here, driving OnTick, until the application quits.
            Events.Run();
        }

        private void LoadSounds()
        {
            // 128 mixer channels allow many effects to overlap. The order of the Add calls below
            // fixes the indices PlaySound uses, from 0 for the fanfare to 13 for the third health
            // sound.
            Mixer.ChannelsAllocated = 128;

            mSounds.Add(new Sound(Program.DataPath + "resources/audio/fanfare.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/gem1.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/gem2.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/gem3.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/slash.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/swoosh.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/thump.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/ting.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/death.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/pain1.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/pain2.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/health1.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/health2.ogg"));
            mSounds.Add(new Sound(Program.DataPath + "resources/audio/health3.ogg")); 
        }
        /// <summary>
        /// Plays only while sounds are on (toggled with S). Index 0 also gets volume 64 after it
        /// starts. An index outside 0..13 makes the list indexer throw.
        /// </summary>
        public void PlaySound(int sound)
        {
            if (mPlaySounds)
            {
                mSounds[sound].Play();

                if (sound == 0)
                    mSounds[sound].Volume = 64;
            }
        }

        #region level creation
        /// <summary>
        /// Builds a fresh shared Level with two mWidth x (mHeight + 1) layers that use the same
        /// tile set, then generates floor 0 and loads it. Runs at startup and again when the menu
        /// starts a game, after mLevels has been cleared.
        /// </summary>
        private void CreateLevel()
        {
            int height = mHeight + 1;
            mLevel = new Level(mEntityFactory);

            mLevel.Grid.AddNewLayer();
            mLevel.Grid.AddNewLayer();

            mLevel.Grid.Layer(0).TileSet = mTileSet;
            mLevel.Grid.Layer(1).TileSet = mTileSet;

            mLevel.Grid.Layer(0).SetSize(mWidth, height);
            mLevel.Grid.Layer(1).SetSize(mWidth, height);

            AddNewLevel();
            LoadLevel(0);
        }
        /// <summary>
        /// Generates one floor and appends it to mLevels. Each of the mWidth columns gets one
        /// blocked cell: with mHeight 10, outer columns 0-2 and 7-9 use 4 + Next(5), giving rows
        /// 4..8, and middle columns 3-6 use 3 + Next(6), giving rows 3..8.
        /// </summary>
        private void AddNewLevel()
        {
            RPGLevel level = new RPGLevel();
            mLevels.Add(level);

            level.Create();

            for (int i = 0; i < mWidth; ++i)
            {
                if (i < 3 || i > 6)
                {
                    level.Block(i, 4 + mRandom.Next(mHeight - 5));
                }
                else
                {
                    level.Block(i, 3 + mRandom.Next(mHeight - 4));
                }
            }

            // mDungeonLevel is the new floor's index when this runs. Floors 0..23 get blobs and
            // floors from 6 up get goblins, so floors 6..23 have both and floors from 24 on have
            // only goblins.
            if (mDungeonLevel < 24) // blobs til level 25
                level.mTypes |= EnemyTypes.Blob;

            if (mDungeonLevel > 5) // goblins introduced level 6
                level.mTypes |= EnemyTypes.Goblin;

            // Floors 0, 4, 8 and so on each get a shrine.
            if (mDungeonLevel % 4 == 0) // shrine
            {
                level.AddShrine();
            }
        }
        /// <summary>
        /// An index outside 0..mLevels.Count-1 is ignored, leaving the current floor and
        /// mDungeonLevel unchanged. Otherwise the method clears the shared Level, applies the
        /// stored floor to it, places the stairs and records the index.
        /// </summary>
        public void LoadLevel(int level)
        {
            if (level < 0)
            {
                return;
            }

            if (level >= mLevels.Count)
            {
                return;
            }

            LevelCleanup();

            // Cleanup runs first, so the removals it queues cover only the previous floor's
            // entities. Stairs get true as the second argument only on floor 0.
            mLevels[level].SetUp(mLevel);
            mStairs.Apply(mLevel, level == 0);

            mDungeonLevel = level;
        }
        /// <summary>
        /// Retires the old floor's contents and keeps the pools. Gold and hit effects are made
        /// inactive for reuse, every listed enemy is queued in mRemoveEnemies, and every layer-0
        /// entity except the player is queued for deferred removal, so the player carries over
        /// between floors.
        /// </summary>
        private void LevelCleanup()
        {
            // cleanup gold
            foreach (Collectable c in mGold)
            {
                c.Active = false;
            }

            // cleanup hit effects
            foreach (HitEffect h in mHitEffects)
            {
                h.Active = false;
            }

            // cleanup enemies
            foreach (Enemy e in mEnemies)
            {
                // Queued rather than removed, because mEnemies is being iterated here.
                mRemoveEnemies.Add(e);
            }

            foreach (Entity e in mLevel.Grid.Layer(0).Entities)
            {
                if (e != mPlayer)
                {
                    // Deferred because the layer's entity collection is being iterated.
                    mLevel.Grid.Layer(0).RemoveEntityDeferred(e);
                }
            }
           
        }
        #endregion
        #region tileset
        /// <summary>
        /// Cuts gfx.png into 24x24 tiles and marks tile 1 as solid on all edges.
        /// </summary>
        private void CreateTileSet()
        {
            mTileSet = new TileSet();
            mTileSet.CreateFromTexture("resources/bitmaps/gfx.png", 24, 24);
            mTileSet.GetTileData(1).mSolid = LevelTile.SolidEdges.All;
        }
        #endregion

        /// <summary>
        /// Each tick updates the keyboard before ProcessKeys and the state code read it, clears the
        /// screen, runs the current state, draws the debug overlays and swaps buffers.
        /// </summary>
        void OnTick(object sender, TickEventArgs args)
        {
            if (mQuit)
                return;

            mKeyboard.Update();
            ProcessKeys();

            // begin frame
			Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

            switch (mState)
            {
                case State.Menu:
                    {
                        // Text is centred on x = 320, half the window width: a string 200 pixels
                        // wide starts at x = 220.
                        int x = 320;
                        int width = mDebugFont.GetStringWidth(mTitle, 2);

                        Rectangle rectangle = new Rectangle(x - width / 2, 48, width, mDebugFont.LineHeight * 2);
                        mBox.Draw(rectangle, Color.White);

                        mDebugFont.PrintString(mTitle, x - width / 2, 48, Color.White, true, 2);

                        string toStart = "Press [Z] to start";
                        width = mDebugFont.GetStringWidth(toStart, 2);
                        mDebugFont.PrintString(toStart, x - width / 2, 360, Color.White, true, 2);

                        string sounds = "[S]ounds are " + (mPlaySounds ? "ON." : "OFF.");
                        width = mDebugFont.GetStringWidth(sounds, 2);
                        mDebugFont.PrintString(sounds, x - width / 2, 300, Color.White, true, 2);

                        string author = "All program and gfx (c) Sam Carter 2007. All audio from freesound.iua.upf.edu.";
                        mDebugFont.PrintString(author, 2, 468, Color.White, false, 1);

                        // Starting a game discards all stored floors, builds a new floor 0 and
                        // creates a new player at (48, 72). The factory retires the previous
                        // player.
                        if (mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.Z))
                        {
                            mLevels.Clear();
                            CreateLevel();
                            mEntityFactory.CreateEntity((int)RPGEntityFactory.EntityTypes.Player, 48, 72, true, mLevel.Grid.Layer(0));
                            mState = State.Game;

                            PlaySound(0);
                        }

                        break;
                    }
                case State.Game:
                    {
                        GameUpdate(args);
                        break;
                    }
                case State.EditAnims:
                    {
                        AnimEditorUpdate();
                        break;
                    }
            }

            Jalromex.Debugging.VectorRenderer.Render();
            Jalromex.Debugging.DebugText.Render();

            // end frame
            Video.GLSwapBuffers();
        }

        /// <summary>
        /// Escape quits from any state. S toggles sound in every state. F1 from the menu also opens
        /// the editor, and leaving the editor always goes to Game.
        /// </summary>
        private void ProcessKeys()
        {
            if (mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.Escape))
            {
                Events.QuitApplication();
            }
            else
            {
                if (mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.S))
                {
                    mPlaySounds = !mPlaySounds;
                }

                if (mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.F1))
                {
                    if (mState == State.EditAnims)
                        mState = State.Game;
                    else
                        mState = State.EditAnims;
                }
            }
        }

        private void AnimEditorUpdate()
        {
            mAnimEditor.Update();
            mAnimEditor.Draw();
        }

        private void GameUpdate(TickEventArgs args)
        {
            float timeSec = args.SecondsElapsed;
            // Elapsed time is capped at 4 x 0.1666, about 0.67 s, so a frame after a long stall
            // advances the level by no more than that.
            const float timeBound = 0.1666f;

            // cap the time
            if (timeSec > timeBound * 4)
                timeSec = timeBound * 4;

            mLevel.Update(timeSec);
            // Sorted after the update and before Draw, so the order reflects this tick's
            // positions.
            mLevel.Grid.Layer(0).YSortEntities();
            mHitNumbers.Update(timeSec);

            // level changing
            if (mStairs.CheckDown())
            {
                ++mDungeonLevel;
                if (mDungeonLevel >= mLevels.Count)
                {
                    AddNewLevel();
                }

                LoadLevel(mDungeonLevel);

                // move the player to top of level
                Program.Player.X = 60;
                Program.Player.Y = 60;
            }
            // Going up from floor 0 is ignored.
            if (mStairs.CheckUp())
            {
                if (mDungeonLevel > 0)
                {
                    --mDungeonLevel;

                    LoadLevel(mDungeonLevel);

                    // move the player to bottom of level
                    Program.Player.X = 177;
                    Program.Player.Y = 60;
                }
            }

            mLevel.Draw(null, Video.Screen.Rectangle, new Point(0, -12), 2);
            mHitNumbers.Draw(2);

            // remove dead enemies.
            foreach (Enemy e in mRemoveEnemies)
            {
                // Done after drawing. This also flushes enemies queued by LevelCleanup, so the
                // list is empty when the next tick's update runs.
                mEnemies.Remove(e);
            }
            mRemoveEnemies.Clear();

            // gui
            mBox.DrawInside(new Rectangle(480, 0, 160, 480), Color.White);

            // Fills the 160-pixel panel to the right of x = 480. Depth is shown one-based, so
            // floor index 0 reads as Depth: 1.
            mHitNumbersFont.PrintString("{cffffff}Level: " + Player.mLevel + "\nExp: " + mPlayer.mExperience + "\nNext: " + mPlayer.mNextLevel + "\nDepth: " + (mDungeonLevel+1) + "\n\nHP:\n " + mPlayer.mHealth + "/" + mPlayer.mMaxHealth + "\n\nRiches:\n " + mPlayer.mGold, 500, 16, Color.White, true, 2);

            // Because the countdown starts at 7, Z only ends it early once fewer than 4 s remain.
            // For example, 3.5 s after death the value is 3.5, so Z sets it to 0. Reaching zero
            // returns to the menu and resets the depth.
            if (mGameOver > 0)
            {
                if (mKeyboard.KeyJustPressed(SdlDotNet.Input.Key.Z) && mGameOver < 4.0f)
                    mGameOver = 0.0f;

                mGameOver -= timeSec;
                if (mGameOver <= 0)
                {
                    mState = State.Menu;
                    mDungeonLevel = 0;
                }

                // Centred on x = 240, the middle of the 480-pixel play area left of the panel.
                int x = 240;
                int width = mHitNumbersFont.GetStringWidth(mDeadText, 2);

                Rectangle rectangle = new Rectangle(x - width / 2, 228, width, mDebugFont.LineHeight * 2);
                mBox.Draw(rectangle, Color.White);

                mHitNumbersFont.PrintString(mDeadText, x - width / 2, 228, Color.White, true, 2);
            }
        }

        /// <summary>
        /// Starts the 7-second countdown only when none is running, so repeated calls do not
        /// restart it.
        /// </summary>
        public void GameOver()
        {
            if (mGameOver <= 0)
            {
                mGameOver = 7;
            }
        }

        // created collectibles
        public void NewCollectibles(int totalValue, Point position)
        {
            // Splits the value into coins of 20, then 5, then 1, with each coin placed at the same
            // point. For 47 with no early stops this gives 20, 20, 5, 1, 1.
            DecreaseTotal(ref totalValue, ref position, 20);
            DecreaseTotal(ref totalValue, ref position, 5);
            DecreaseTotal(ref totalValue, ref position, 1);
        }
        /// <summary>
        /// Emits coins of one size while the remaining total covers that size, subtracting each
        /// coin. After each coin there is a 20% chance (NextDouble &gt; 0.8) of leaving this size
        /// early. Both values are ref, so the next call continues from what is left.
        /// </summary>
        private void DecreaseTotal(ref int totalValue, ref Point position, int amount)
        {
            while (totalValue >= amount)
            {
                position = NewCollectible(position, amount);
                totalValue -= amount;

                // then get out sometimes
                if (mRandom.NextDouble() > 0.8)
                    return;
            }
        }

        /// <summary>
        /// Takes the first inactive pooled coin, or makes a new 4x6 one and adds it to the pool and
        /// layer 0. Returns position unchanged.
        /// </summary>
        private Point NewCollectible(Point position, int amount)
        {
            bool added = false;
            foreach (Collectable c in mGold)
            {
                if (!c.Active)
                {
                    added = true;
                    c.Start(position, amount);
                    c.Layer = mLevel.Grid.Layer(0);

                    // Contains keeps a coin already in layer 0 from being added twice, and a coin
                    // taken out of the layer by LevelCleanup is added back.
                    if (!mLevel.Grid.Layer(0).Entities.Contains(c))
                    {
                        mLevel.Grid.Layer(0).AddEntityDeferred(c);
                    }

                    break;
                }
            }

            if (!added)
            {
                EI_Dynamic info = new EI_Dynamic();
                info.mHeight = 6;
                info.mWidth = 4;

                Collectable collect = new Collectable(4, 0, info);
                mGold.Add(collect);

                collect.Start(position, amount);

                collect.Layer = mLevel.Grid.Layer(0);

                mLevel.Grid.Layer(0).AddEntityDeferred(collect);
            }

            return position;
        }

        /// <summary>
        /// Uses the same pooling as NewCollectible: the first inactive effect is restarted, or else
        /// a new 6x6 effect is made, pooled and added to layer 0.
        /// </summary>
        public void NewHitEffect(Point position)
        {
            bool added = false;
            foreach (HitEffect h in mHitEffects)
            {
                if (!h.Active)
                {
                    added = true;
                    h.Start(position);

                    // Contains keeps an effect already in layer 0 from being added twice, and an
                    // effect taken out of the layer by LevelCleanup is added back.
                    if (!mLevel.Grid.Layer(0).Entities.Contains(h))
                    {
                        mLevel.Grid.Layer(0).AddEntityDeferred(h);
                    }

                    break;
                }
            }

            if (!added)
            {
                EI_Dynamic info = new EI_Dynamic();
                info.mHeight = 6;
                info.mWidth = 6;

                HitEffect effect = new HitEffect(5, 0, info);
                mHitEffects.Add(effect);

                effect.Start(position);

                mLevel.Grid.Layer(0).AddEntityDeferred(effect);
            }
        }
    }
}
