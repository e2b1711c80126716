using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
	/// <summary>
	/// Keeps a duplicate of the layer taken at construction, so Undo restores the whole layer
	/// object rather than shrinking or growing it back.
	/// </summary>
	class MapEditorActionResizeLayer : MapEditorAction
	{
		int					mLayerIndex;
		int					mNewWidth;
		int					mNewHeight;
		GridLayer			mCopyOfOldLayer;

		public MapEditorActionResizeLayer(Level level, int layerIndex, int newWidth, int newHeight)
			:base("Delete Layer", level)
		{
			mNewWidth					= newWidth;
			mNewHeight					= newHeight;
			mLayerIndex					= layerIndex;
			// The snapshot is taken when the action is built, not in Do, so Undo restores the
			// state as it was at construction time.
			mCopyOfOldLayer				= Level.Grid.Layer(mLayerIndex).Duplicate();
		}

		public override void Do()
		{
			Level.Grid.Layer(mLayerIndex).SetSize(mNewWidth, mNewHeight);
		}

		public override void Undo()
		{
			// A copy goes back, so a redo resizes it and leaves the snapshot as it was.
			Level.Grid.SetLayer(mLayerIndex, mCopyOfOldLayer.Duplicate());
		}

		public override void Redo()
		{
			Do();
		}
	}
	
	
	class MapEditorActionModifyEntireTileset : MapEditorAction
	{
        TileSet		mPreviousTileset;
        TileSet		mNewTileset;
        private TileSet		mTileSet;

        public MapEditorActionModifyEntireTileset(TileSet tilesetToModify, TileSet newTileset, Level level)
			: base("Modify tileset", level)
		{
			mTileSet					= tilesetToModify;
			// Both tilesets are copied into fresh objects so later edits to the passed-in tilesets
			// cannot change what Undo and Do restore.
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
