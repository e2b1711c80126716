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
}
