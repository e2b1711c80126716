/*
 * Undoable tileset replacement: the constructor fills two new TileSets by CopyFrom, from the
 * target and from the replacement, leaving the target as is; Do and Redo copy the replacement into
 * it, Undo the earlier state.
 */
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
	class MapEditorActionModifyEntireTileset : MapEditorAction
	{
        TileSet		mPreviousTileset;
        TileSet		mNewTileset;
        private TileSet		mTileSet;

        public MapEditorActionModifyEntireTileset(TileSet tilesetToModify, TileSet newTileset, Level level)
			: base("Modify tileset", level)
		{
			mTileSet					= tilesetToModify;
			mPreviousTileset			= new TileSet();
			mPreviousTileset.CopyFrom(tilesetToModify);

			mNewTileset				= new TileSet();
			mNewTileset.CopyFrom(newTileset);
		}

		public override void Do()
		{
			mTileSet.CopyFrom(mNewTileset);
		}

		public override void Undo()
		{
			mTileSet.CopyFrom(mPreviousTileset);
		}

		public override void Redo()
		{
			Do();
		}
	}
}
