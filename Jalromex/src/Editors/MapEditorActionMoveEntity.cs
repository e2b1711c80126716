/*
 * Records an entity move as an undoable editor action. The constructor captures the entity's
 * current X and Y as the previous position, so it must be built before the entity moves. Do sets
 * the new position and Undo restores the captured one, both with Z set to zero.
 */
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;

namespace Jalromex.Editors
{
    class MapEditorActionMoveEntity : MapEditorAction
    {
        int mPreviousX;
        int mPreviousY;
        int mNewX;
        int mNewY;

        Entity mEntity = null;

        public MapEditorActionMoveEntity(Entity entity, int newX, int newY, Level level)
            : base("Move Entity", level)
        {
            mPreviousX = entity.X;
            mPreviousY = entity.Y;
            mNewX = newX;
            mNewY = newY;
            mEntity = entity;
        }

        public override void Do()
        {
            mEntity.Position = new Vector(mNewX, mNewY, 0.0f);
        }

        public override void Undo()
        {
            mEntity.Position = new Vector(mPreviousX, mPreviousY, 0.0f);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
