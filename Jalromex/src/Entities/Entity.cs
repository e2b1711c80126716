/*
 * Base game object that holds an id, a type number, an active flag and a position, and tests
 * collisions against a 16 by 16 box placed at that position. Every Intersects overload ends up
 * calling Box, so a subclass that overrides Box changes hit tests and the debug outline together.
 * Draw outlines the box on the SDL screen surface, scaled by a zoom factor. Save writes the common
 * fields as attributes of an "entity" XML element. The other virtual members are empty hooks for
 * subclasses.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using Jalromex.Entities;
using Jalromex.Debugging;
using Jalromex.World;

namespace Jalromex.Entities
{
    public class Entity
    {
        private int mID = 0;
        private bool mActive = true;
        private int mType = 0;
        protected SdlDotNet.Core.Vector mPosition = new SdlDotNet.Core.Vector(160, 160, 0);
        private bool mOnScreen = false;

        public SdlDotNet.Core.Vector Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public bool OnScreen
        {
            get { return mOnScreen; }
            set { mOnScreen = value; }
        }

        public Entity(int type, int id, EntityInitialisation initData)
        {
            mID = id;
            // The ushort cast wraps the type into 0..65535 before it is stored as an int. For
            // example, 70000 becomes 4464 and -1 becomes 65535. The Type setter does not apply
            // this cast.
            mType = (ushort)type;
        }

        public virtual void Reset()
        {
        }

        public virtual void LoadResources()
        {
        }

        public int ID
        {
            get { return mID; }
            set { mID = value; }
        }
        
        public int Type
        {
            get { return mType; }
            set { mType = value; }
        }
        
        public int X
        {
            // Position components are truncated to whole pixels, so 12.9 reads as 12.
            get { return (int)mPosition.X; }
            set { mPosition.X = value; }
        }
        
        public int Y
        {
            get { return (int)mPosition.Y; }
            set { mPosition.Y = value; }
        }

        public bool Active
        {
            get { return mActive; }
            set { mActive = value; }
        }

        public virtual Rectangle Box()
        {
            // All hit tests and the debug outline use this box, whose top-left corner is the
            // position.
            return new Rectangle(X, Y, 16, 16);
        }

        // Is pixel location within this entity's box?
        public bool Intersects(int pixX, int pixY)
        {
            Rectangle boxEntity = Box();
            
            // Left and top edges count as inside, right and bottom edges as outside. A box at
            // (0,0) therefore contains pixels 0..15 on each axis.
            return (pixX >= boxEntity.Left && pixX < boxEntity.Right
                && pixY >= boxEntity.Top && pixY < boxEntity.Bottom);
        }

        public bool Intersects(Entity obj)
        {
            Rectangle box = obj.Box();
            
            return Intersects(box);
        }

        public bool Intersects(Rectangle otherRect)
        {
            Rectangle box = Box();

            // Left and top use <=, but right and bottom use >. A rectangle whose right edge equals
            // the box's left edge counts as overlapping, while one starting exactly at the box's
            // right edge does not.
            if (box.Left <= otherRect.Right   &&
                box.Right > otherRect.Left    &&
                box.Top <= otherRect.Bottom   &&
                box.Bottom > otherRect.Top)
                return true;
            else return false;
        }
        
        public bool Intersects(SdlDotNet.Core.Vector position)
        {
            // A zero-size rectangle reduces the test to Left <= X < Right and Top <= Y < Bottom,
            // which gives the same result as the pixel overload.
            Rectangle rect = new Rectangle((int)position.X, (int)position.Y, 0, 0);
            return Intersects(rect);
        }

        public virtual void Update(float TimeInterval)
        {
        }

        public virtual void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
        }

        public virtual void PreDraw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
        }

        public virtual void Draw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            SdlDotNet.Graphics.Surface screen = SdlDotNet.Graphics.Video.Screen;
            // The screen offset is added before scaling. With screenX 10, box X 20 and zoom 2, the
            // left edge lands at 60.
            Rectangle box = new Rectangle(
                (int)((screenX + Box().X) * zoom),
                (int)((screenY + Box().Y) * zoom),
                (int)(Box().Width * zoom),
                (int)(Box().Height * zoom));
            Line line;
            // Coordinates are cast to short for the SDL line primitive. The four lines trace the
            // box clockwise from the top-left corner.
            line = new Line((short)(box.Left), (short)(box.Top), (short)(box.Right), (short)(box.Top));
            line.Draw(screen, color);
            line = new Line((short)(box.Right), (short)(box.Top), (short)(box.Right), (short)(box.Bottom));
            line.Draw(screen, color);
            line = new Line((short)(box.Right), (short)(box.Bottom), (short)(box.Left), (short)(box.Bottom));
            line.Draw(screen, color);
            line = new Line((short)(box.Left), (short)(box.Bottom), (short)(box.Left), (short)(box.Top));
            line.Draw(screen, color);
        }

        public virtual void Save(XmlDocument xd, XmlElement ParentNode)
        {
            XmlElement Node = xd.CreateElement("entity");
            XmlAttribute Att = xd.CreateAttribute("id");
            Att.Value = mID.ToString();
            Node.Attributes.Append(Att);
            Att = xd.CreateAttribute("x");
            Att.Value = X.ToString();
            Node.Attributes.Append(Att);
            Att = xd.CreateAttribute("y");
            Att.Value = Y.ToString();
            Node.Attributes.Append(Att);
            Att = xd.CreateAttribute("on");
            // A bool is written as "True" or "False".
            Att.Value = mActive.ToString();
            Node.Attributes.Append(Att);
            Att = xd.CreateAttribute("type");
            Att.Value = mType.ToString();
            Node.Attributes.Append(Att);
            ParentNode.AppendChild(Node);
        }

        public virtual void TakeHit(Entity from, HitData hd)
        {
        }
    }
}
