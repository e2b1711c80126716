/*
 * Base for entity factories that share one DynamicCollision: CreateEntity takes a fresh id from
 * NextID and hands it, with the type, position, active flag and layer, to the subclass's
 * CreateEntitySetId.
 */
using SdlDotNet.Graphics;
using System.Xml.Serialization;


using Jalromex.Drawing;
using Jalromex.Animationery;
using Jalromex.World;


namespace Jalromex.Entities
{
    public abstract class EntityFactory
    {
        protected DynamicCollision mDynamicCollision;
        private int mNextID = 0;

        public EntityFactory(DynamicCollision dc)
        {
            mDynamicCollision = dc;
        }

        public Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            return CreateEntitySetId(type, NextID, x, y, active, layer);
        }

        /// <summary>
        /// The counter is incremented before it is returned, so the first id is 1, and every read
        /// uses up an id.
        /// </summary>
        protected int NextID
        {
            get
            {
                mNextID++;
                return mNextID;
            }
        }

        public abstract Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer);
        public abstract int[] GetEntitySet();
    }
}
