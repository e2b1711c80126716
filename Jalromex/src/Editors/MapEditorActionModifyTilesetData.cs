/*
 * Editor step that overwrites one tile's data in a tileset and can restore the old data.
 */
using SdlDotNet.Core;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionModifyTilesetData : MapEditorAction
    {
        public MapEditorActionModifyTilesetData(TileSet tileset, int gridX, int gridY, LevelTile newTile, Level level)
            : base("Modify tileset collision", level)
        {
            mTileSet = tileset;

            // Row-major index: with a tileset width of 16, gridX 3 and gridY 2 give 35.
            mTileIndex = gridY * tileset.Width + gridX;

            // The old data is copied now, at construction, so Undo restores it as it was when the
            // step was made.
            mPreviousTile = new LevelTile();
            mPreviousTile.Set( tileset.GetTileData(mTileIndex) );

            mNewTile = newTile;
        }

        public override void Do()
        {
            mTileSet.GetTileData(mTileIndex).Set(mNewTile);
        }

        public override void Undo()
        {
            mTileSet.GetTileData(mTileIndex).Set(mPreviousTile);
        }

        public override void Redo()
        {
            Do();
        }

        int mTileIndex;
        LevelTile mPreviousTile;
        LevelTile mNewTile;
        TileSet mTileSet;
    }
}
