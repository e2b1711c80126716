/*
 * Builds game entities by numeric type for the engine's factory base. Each known type gets a
 * collision box size and a concrete class. A new player replaces the static Program.Player, and
 * enemies join Program.mEnemies. Each created entity is added to the given layer, loads its
 * resources, registers with collision and is placed at (x, y); an unknown type returns null with
 * none of these effects.
 */
using System;
using Jalromex;
using Jalromex.Entities;
using Jalromex.World;
using Tao.OpenGl;
using SdlDotNet;

namespace rpgcomp
{
    class RPGEntityFactory : Jalromex.Entities.EntityFactory
    {
        public RPGEntityFactory(DynamicCollision dc)
            : base(dc)
        {
        }

        /// <summary>
        /// The numeric type is passed to each constructor as a char. Player boxes are 24x8 and
        /// enemy boxes 12x8.
        /// </summary>
        public override Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            Dynamic dynamic = null;

            switch ((EntityTypes)type)
            {
                case EntityTypes.Player:
                    {
                        EI_Dynamic ed = new EI_Dynamic();
                        ed.mWidth = 24;
                        ed.mHeight = 8;
                        dynamic = new Player((char)type, id, ed);

                        // The previous player is deactivated and removed from collision before
                        // being replaced.
                        if (Program.Player != null)
                        {
                            Program.Player.Active = false;
                            mDynamicCollision.RemoveDynamic(Program.Player);
                        }

                        Program.Player = (Player)dynamic;

                        break;
                    }
                case EntityTypes.Blob:
                    {
                        EI_Dynamic ed = new EI_Dynamic();
                        ed.mWidth = 12;
                        ed.mHeight = 8;
                        dynamic = new Blob((char)type, id, ed);
                        Program.mEnemies.Add((Enemy)dynamic);
                        break;
                    }
                case EntityTypes.Goblin:
                    {
                        EI_Dynamic ed = new EI_Dynamic();
                        ed.mWidth = 12;
                        ed.mHeight = 8;
                        dynamic = new Goblin((char)type, id, ed);
                        Program.mEnemies.Add((Enemy)dynamic);
                        break;
                    }
            }

            // The entity is added to the layer and given it before LoadResources runs; its
            // position is set last.
            if (dynamic != null)
            {
                layer.AddEntity(dynamic);
                dynamic.Layer = layer;
                dynamic.LoadResources();
                mDynamicCollision.AddDynamic(dynamic);

                dynamic.Position = new SdlDotNet.Core.Vector(x, y, 0);
            }
            return dynamic;
        }

        public override int[] GetEntitySet()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Callers pass these as plain ints, so the values 0, 1 and 2 must stay in this order.
        /// </summary>
        public enum EntityTypes
        {
            Player = 0,
            Blob,
            Goblin
        }
    }
}
