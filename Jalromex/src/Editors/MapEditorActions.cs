/*
 * Undoable map editor commands run through Do, Undo and Redo on a Level. One appends a grid layer
 * and remembers its index so Undo can delete it. The other copies a tile's old and new contents
 * and writes either one back into the grid. Redo just repeats Do.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionNewLayer : MapEditorAction
    {
        private int mLayerIndex;

        public MapEditorActionNewLayer(Level level)
            : base("New Layer", level)
        {

        }

        public override void Do()
        {
            Level.Grid.AddNewLayer();
            // The new layer is taken to be the last one, and Undo deletes by this index.
            mLayerIndex = Level.Grid.NumLayers - 1;
        }

        public override void Undo()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        public override void Redo()
        {
            Do();
        }
    }

    class MapEditorActionModifyTile : MapEditorAction
    {
        private int mGridX;
        private int mGridY;
        private int mLayer;

        private LevelTile mPreviousTile;
        private LevelTile mNewTile;

        public MapEditorActionModifyTile(Level level, int gridX, int gridY, int layer, LevelTile newTile)
            : base("Modify tile", level)
        {
            mPreviousTile = new LevelTile();
            // The old contents are copied now, before Do runs, so Undo restores the tile as it was
            // when the action was made.
            mPreviousTile.Set(level.Grid.GetTile(gridX, gridY, layer));

            mNewTile = new LevelTile();
            mNewTile.Set(newTile);

            mGridX = gridX;
            mGridY = gridY;
            mLayer = layer;
        }

        public override void Do()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mNewTile);

            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Undo()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mPreviousTile);

            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Redo()
        {
            Do();
        }
    }
}
