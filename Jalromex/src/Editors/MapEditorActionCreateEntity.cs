/*
 * Editor step that places an entity on one grid layer and can take it off again.
 */
using SdlDotNet.Core;
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionCreateEntity : MapEditorAction
    {
        public MapEditorActionCreateEntity(int type, int id, int x, int y, bool active, int layer, Level level)
            : base("Create Entity", level)
        {
            mType = type;

            mX = x;
            mY = y;
            mActive = active;
            mLayer = layer;
        }

        /// <summary>
        /// The entity is created only on the first Do; Redo reuses that object, so undo and redo
        /// move one instance in and out of the layer instead of making copies.
        /// </summary>
        public override void Do()
        {
            if (mCreatedEntity == null)
            {
                // Create new entity
                mCreatedEntity = Level.CreateEntity(mType, mX, mY, mActive, Level.Grid.Layer(mLayer));
            }

            Level.Grid.Layer(mLayer).AddEntity(mCreatedEntity);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mCreatedEntity);
        }

        public override void Redo()
        {
            Do();
        }

        int mType;

        int mX;
        int mY;
        bool mActive;
        int mLayer;

        Entity mCreatedEntity = null;
    }
}
