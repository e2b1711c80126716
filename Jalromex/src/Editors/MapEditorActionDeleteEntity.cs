/*
 * Wraps removal of one entity from one grid layer of a level as an undoable editor action. Do
 * removes it, Undo adds the same entity object back to that layer, and Redo repeats Do.
 */
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionDeleteEntity : MapEditorAction
    {
        int mLayer;

        Entity mEntityToDelete = null;

        public MapEditorActionDeleteEntity(Entity entityToDelete, int layer, Level level)
            : base("Delete Entity", level)
        {
            mEntityToDelete = entityToDelete;
            mLayer = layer;
        }

        public override void Do()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mEntityToDelete);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayer).AddEntity(mEntityToDelete);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
