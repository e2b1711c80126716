/*
 * Holds one level: a LevelGrid of layers and the entity factory used to create entities in them.
 * Load reads the single 'map' element from an XML file under Program.DataPath and hands it to the
 * grid. Save writes a 'Level' root that carries the map id, with the grid's 'map' element inside.
 * Update, Draw and LoadResources pass straight through to the grid.
 */
using System;
using SdlDotNet.Graphics;
using System.Xml;
using Jalromex.Entities;
using System.Drawing;

namespace Jalromex.World
{
    public class Level
    {
        Entities.EntityFactory EntFact { get { return mEntityFactory; } }
        Entities.EntityFactory mEntityFactory = null;

        LevelGrid mGrid = null;
        public LevelGrid Grid { get { return mGrid; } }

        int mMapID = 0;

        public Level(Jalromex.Entities.EntityFactory ef)
        {
            // The grid is created before the factory is stored, and it gets this level as its
            // owner.
            mGrid = new LevelGrid(this);
            mEntityFactory = ef;
        }

        public Entities.Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            // Without a factory, entity creation returns null instead of throwing.
            if (mEntityFactory == null)
                return null;
            return mEntityFactory.CreateEntity(type, x, y, active, layer);
        }

        public Entities.Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            if (mEntityFactory == null)
                return null;

            return mEntityFactory.CreateEntitySetId(type, id, x, y, active, layer);
        }

        #region Loading/Saving
        public void Load(string filename)
        {
            // Appends .xml when it is missing. The name is joined to DataPath by plain string
            // concatenation, not Path.Combine.
            if (!filename.EndsWith(".xml"))
                filename += ".xml";

            XmlDocument doc = new XmlDocument();
            doc.Load(Program.DataPath + filename);

            var DocElements = doc.GetElementsByTagName("map");
            // More than one 'map' element throws. With none, the indexer yields null and the grid
            // receives a null element.
            if (DocElements.Count > 1)
                throw new Exception("Too many 'map' elements.");

            mGrid.Load((XmlElement)DocElements[0], this);
        }

        public void Save(string filename)
        {
            if (!filename.EndsWith(".xml"))
                filename += ".xml";

            XmlDocument xd = new XmlDocument();
            XmlAttribute xa = null;

            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));


            XmlElement xeRoot = xd.CreateElement("Level");

            xa = xd.CreateAttribute("id");
            // The root carries the map id; Load does not read it back and only searches for the
            // 'map' element.
            xa.Value = string.Format("{0}", mMapID);
            xeRoot.Attributes.Append(xa);

            xd.AppendChild(xeRoot);



            XmlElement xeMap = xd.CreateElement("map");

            // The grid fills the empty 'map' element before it is attached to the root.
            mGrid.Save(xd, xeMap);

            xeRoot.AppendChild(xeMap);

            xd.Save(Program.DataPath + filename);
        }
        #endregion

        public void Update(float TimeInterval)
        {
            mGrid.Update(TimeInterval);
        }

        public void Draw(Surface surface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            mGrid.Draw(surface, screenRect, worldOriginInScreenSpace, zoom);
        }

        public void LoadResources()
        {
            mGrid.LoadResources();
        }
    }
}
