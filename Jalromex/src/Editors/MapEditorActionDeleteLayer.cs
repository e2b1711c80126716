/*
 * Editor step that deletes a layer by index and on undo puts the same layer object, with its
 * contents, back at that index.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionDeleteLayer : MapEditorAction
    {
        public MapEditorActionDeleteLayer(Level level, GridLayer toDelete, int layerIndex)
            : base("Delete Layer", level)
        {
            mLayer = toDelete;
            mLayerIndex = layerIndex;
        }

        public override void Do()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        /// <summary>
        /// This relies on later steps having been undone first, so the index again points where the
        /// layer was.
        /// </summary>
        public override void Undo()
        {
            Level.Grid.InsertExistingLayer(mLayerIndex, mLayer);
        }

        public override void Redo()
        {
            Do();
        }

        private GridLayer mLayer;
        private int mLayerIndex;
    }
}
