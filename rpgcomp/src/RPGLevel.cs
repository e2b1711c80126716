/*
 * Builds one 10 by 10 dungeon room from a plan, mField, where 1 marks a block and 2 a shrine.
 * Create clears the plan, Block and AddShrine mark cells, and SetUp then writes the plan into the
 * level's tile layers, rings it with blocks and spawns enemies. Shrine tiles and spawn positions
 * read Program.Instance.mLevel rather than the level argument.
 */
using Jalromex.World;
using Jalromex.Entities;

namespace rpgcomp
{
    class RPGLevel
    {
        // dimensions of the level field
        public static readonly int width = 10;
        public static readonly int height = 10;
        public EnemyTypes mTypes = EnemyTypes.None;
        int[,] mField = new int[width,height];

		public RPGLevel()
		{
		}

        public void Create()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    mField[x,y] = 0;
                }
            }
        }

        public void SetUp(Level level)
        {
            for (int x = 0; x < width; x++)
            {
                // Rows run to height inclusive because a plan block at row y is drawn one row
                // lower, at y + 1.
                for (int y = 0; y < height + 1; y++)
                {
                    level.Grid.Layer(0).GetTile(x, y).Set(
                            level.Grid.Layer(0).TileSet.GetTileData(0));
                    level.Grid.Layer(1).GetTile(x, y).Set(
                            level.Grid.Layer(1).TileSet.GetTileData(3));
                }
                // draw border
                level.Grid.Layer(0).GetTile(x, 0).Set(
                            level.Grid.Layer(0).TileSet.GetTileData(1));
            }

            // Marks the outer ring of the plan as blocks. The inner loop repeats for every x,
            // setting the same side cells again each pass with the same result.
            for (int x = 0; x < width; x++)
            {
                Block(x, 0);
                Block(x, height - 1);
                for (int y = 0; y < height - 1; y++)
                {
                    Block(0, y);
                    Block(width - 1, y);
                }
            }

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Blocks go to tile row y + 1, but a shrine tile is set at row y directly.
                    if (mField[x,y] == 1)
                        PlaceBlock(x, y + 1, level);
                    // ev. add shrine
                    if (mField[x,y] == 2)
                        Program.Instance.mLevel.Grid.Layer(0).GetTile(x, y).Set(
                            Program.Instance.mLevel.Grid.Layer(0).TileSet.GetTileData(8));
                }
            }

            // add enemies
            SetUpEntities();
        }

        private void SetUpEntities()
        {
            // With both types allowed, each of the twenty attempts makes a blob half the time, a
            // goblin a quarter of the time and nothing otherwise, which comes to about 10 blobs
            // and 5 goblins.
            for (int i = 0; i < 20; i++)
            {
                if (TryCreate(EnemyTypes.Blob, (int)RPGEntityFactory.EntityTypes.Blob)) { continue; }
                if (TryCreate(EnemyTypes.Goblin, (int)RPGEntityFactory.EntityTypes.Goblin)) { continue; }
            }
        }

        private bool TryCreate(EnemyTypes type, int typeID)
        {
            bool res = false;
            int x, y;
            if ((mTypes & type) != EnemyTypes.None)
            {
                if (Program.mRandom.NextDouble() > 0.5)
                {
                    FindFreeTile(out x, out y);
                    // Adding 12 to a multiple of 24 centres the enemy in its tile, so tile (3, 4)
                    // gives (84, 108).
                    Program.Instance.mEntityFactory.CreateEntity(typeID, 12 + x * 24, 12 + y * 24, true,
                        Program.Instance.mLevel.Grid.Layer(0));
                    res = true;
                }
            }
            return res;
        }

        public void AddShrine()
        {
            int x, y;
            FindFreeTileField(out x, out y);
            mField[x, y] = 2;
        }

        private void FindFreeTileField(out int x, out int y)
        {
            x = 2 + Program.mRandom.Next(6);
            y = 2;
        }
        private static void FindFreeTile(out int x, out int y)
        {
            x = 1 + Program.mRandom.Next(8);
            y = 2 + Program.mRandom.Next(8);
            
            // Scans right and then down from a random start until it finds a tile with index 0
            // that is not one of the stair cells (1, 2) and (8, 2); past row 10 it wraps back to
            // (2, 2).
            while (Program.Instance.mLevel.Grid.Layer(0).GetTile(x, y).mIndex != 0 ||
                (x == 1 && y == 2) || (x == 8 && y == 2))
            {
                x = x + 1;
                if (x > 9)
                {
                    x = 1;
                    y = y + 1;
                    if (y > 10)
                    {
                        y = 2;
                        x = 2;
                    }
                }
            }
        }

        public void Block(int x, int y)
        {
            mField[x,y] = 1;
        }

        private void PlaceBlock(int x, int y, Level level)
        {
            // Tile 1 marks the block. Blocks below row 1 also get a Block entity drawn 24 pixels
            // lower, and the tile above gets wall tile 2, or tile 7 when that tile is still floor.
            level.Grid.Layer(0).GetTile(x, y).Set(
                level.Grid.Layer(0).TileSet.GetTileData(1));
            // higher level if it can't see the wall
            if (y != 1)
            {
                Block block = new Block(0, 0, new EntityInitialisation());
                block.X = x * level.Grid.Layer(0).TileSet.TileWidth;
                block.Y = y * level.Grid.Layer(0).TileSet.TileHeight + 24;
                level.Grid.Layer(0).AddEntityDeferred(block);
            }
            // if wall exists too
            if (y > 0)
            {
                int tile = 2;
                if (level.Grid.Layer(0).GetTile(x, y - 1).mIndex == 0)
                    tile = 7;
                level.Grid.Layer(1).GetTile(x, y - 1).Set(
                    level.Grid.Layer(1).TileSet.GetTileData(tile));
            }
        }
    }
}
