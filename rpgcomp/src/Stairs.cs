/*
 * Places stair tiles on layer 0 and tests whether the player stands on them. Apply draws the up
 * stair at column 1 (tiles 4 and 5 in rows 1 and 2) unless noUp is set, and always puts the down
 * stair (tile 6) in the second-to-last column of row 2, giving both a solid bottom edge. CheckDown
 * and CheckUp build the pixel rectangle of those row-2 tiles from the tile size and test the
 * player's point against it.
 */
using System;
using Jalromex.World;

namespace rpgcomp
{
	class Stairs
	{
		public Stairs()
		{
		}

        public void Apply(Level level, bool noUp)
        {
            // create stairs
            if (!noUp)
            {
                level.Grid.Layer(0).GetTile(1, 1).Set(
                    level.Grid.Layer(0).TileSet.GetTileData(4));
                level.Grid.Layer(0).GetTile(1, 2).Set(
                    level.Grid.Layer(0).TileSet.GetTileData(5));
                level.Grid.Layer(0).GetTile(1, 2).mSolid |= LevelTile.SolidEdges.Bottom;
            }
            level.Grid.Layer(0).GetTile(level.Grid.Layer(0).Width - 2, 2).Set(
                level.Grid.Layer(0).TileSet.GetTileData(6));
            level.Grid.Layer(0).GetTile(level.Grid.Layer(0).Width - 2, 2).mSolid |= LevelTile.SolidEdges.Bottom;
        }

        public bool CheckDown()
        {
            Level level = Program.Instance.mLevel;
            System.Drawing.Rectangle lastStep = new System.Drawing.Rectangle(
                (level.Grid.Layer(0).Width - 2) * level.Grid.Layer(0).TileSet.TileWidth,
                2 * level.Grid.Layer(0).TileSet.TileHeight,
                level.Grid.Layer(0).TileSet.TileWidth,
                level.Grid.Layer(0).TileSet.TileHeight);
            // Rectangle.Contains excludes the right and bottom edges, so a player exactly on them
            // does not count.
            if (lastStep.Contains(Program.Player.X, Program.Player.Y))
                return true;
			return false;
        }

        public bool CheckUp()
        {
            Level level = Program.Instance.mLevel;
            System.Drawing.Rectangle firstStep = new System.Drawing.Rectangle(
                1 * level.Grid.Layer(0).TileSet.TileWidth,
                2 * level.Grid.Layer(0).TileSet.TileHeight,
                level.Grid.Layer(0).TileSet.TileWidth,
                level.Grid.Layer(0).TileSet.TileHeight);
            if (firstStep.Contains(Program.Player.X, Program.Player.Y))
                return true;
			return false;
        }
	}
}
