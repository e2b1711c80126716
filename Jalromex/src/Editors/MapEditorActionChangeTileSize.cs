/*
 * Records a layer's tile width and height when the action is built and switches that layer's tile
 * set between the old and new sizes: Do and Redo apply the new size, and Undo restores the
 * recorded one.
 */
namespace Jalromex.Editors
{
    class MapEditorActionChangeTileSize : MapEditorAction
    {
        int mLayerIndex;
        int mOldWidth, mOldHeight, mNewWidth, mNewHeight;

        public MapEditorActionChangeTileSize(World.Level level, int layerIndex, int newWidth, int newHeight) : base("Change tile size", level)
        {
            mLayerIndex = layerIndex;
            // Read at construction, so the action must be built before the tile set changes, or
            // the new size would be taken as the old.
            mOldWidth = Level.Grid.Layer(mLayerIndex).TileSet.TileWidth;
            mOldHeight = Level.Grid.Layer(mLayerIndex).TileSet.TileHeight;
            mNewWidth = newWidth;
            mNewHeight = newHeight;
        }

        public override void Do()
        {
            Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mNewWidth, mNewHeight);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mOldWidth, mOldHeight);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
