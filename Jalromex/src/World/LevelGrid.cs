using System;
using System.Collections.Generic;
using System.Linq;
using SdlDotNet.Graphics;
using System.Drawing;

using System.Xml;
using Jalromex.Entities;
using Jalromex.Drawing;
using Jalromex.Animationery;

namespace Jalromex.World
{
	public class LevelGrid
	{
		Level	mLevel;
		#region grid settings for new levels
		private int				mDefaultGridSizeX					= 32;
		private int				mDefaultGridSizeY					= 32;

		/// <summary>
		/// Default grid size x axis
		/// </summary>
		public int				DefaultGridSizeX
		{
			get { return mDefaultGridSizeX; }
		}

		/// <summary>
		/// Default grid size y axis
		/// </summary>
		public int				DefaultGridSizeY
		{
			get { return mDefaultGridSizeY; }
		}
		#endregion grid settings for new levels

		#region grid content that changes based on whether we load a level or make a blank one

		/// <summary>
		/// Layer order is draw order: index 0 is drawn first and is the farthest back.
		/// </summary>
		private List<GridLayer>	mLayers								= new List<GridLayer>();

		#endregion grid content that changes based on whether we load a level or make a blank one

		#region constructor and destructor

		public LevelGrid(Level level)
		{
			mLevel = level;
		}

		#endregion constructor and destructor

		#region Adding and removing layers

		/// <summary>
		/// The new layer uses the current default size and goes on top of all the others.
		/// </summary>
		public void AddNewLayer()
		{
			mLayers.Add(new GridLayer(mLevel));
			mLayers[mLayers.Count-1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
		}

		public void InsertExistingLayer(int at, GridLayer layer)
		{
			mLayers.Insert(at, layer);
		}

		public void SetLayer(int at, GridLayer layer)
		{
			mLayers[at] = layer;
		}

		public void DeleteLayer(int layer)
		{
			mLayers.RemoveAt(layer);
		}

		public void ClearLayers()
		{
			mLayers.Clear();
		}

		public void SetDefaultGridSize(int x, int y)
		{
			mDefaultGridSizeX = x;
			mDefaultGridSizeY = y;
		}
		#endregion adding and removing layers

		#region General Managemens

		/// <summary>
		/// Builds two layers; the second has a solid border of tile index 1 around its edge. For
		/// example, a 32x32 default gives 124 border tiles.
		/// </summary>
		private void MakeDefaultLevel()
		{
			mLayers.Add(new GridLayer(mLevel));
			mLayers.Add(new GridLayer(mLevel));
			mLayers[0].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
			mLayers[1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
			for(int x = 0; x < mDefaultGridSizeX; x++)
			{
				mLayers[1].GetTile(x, 0).mIndex = 1;
				mLayers[1].GetTile(x, 0).mSolid = LevelTile.SolidEdges.All;
				mLayers[1].GetTile(x, mDefaultGridSizeY - 1).mIndex = 1;
				mLayers[1].GetTile(x, mDefaultGridSizeY - 1).mSolid = LevelTile.SolidEdges.All;
			}
			for(int y = 0; y < mDefaultGridSizeY; y++)
			{
				mLayers[1].GetTile(0, y).mIndex = 1;
				mLayers[1].GetTile(0, y).mSolid = LevelTile.SolidEdges.All;
				mLayers[1].GetTile(mDefaultGridSizeX - 1, y).mIndex = 1;
				mLayers[1].GetTile(mDefaultGridSizeX - 1, y).mSolid = LevelTile.SolidEdges.All;
			}		
		}
		#endregion general management

		#region saving and loading
		/// <summary>
		/// Saves the layours into the document correctly
		/// </summary>
		/// <param name="xd"></param>
		/// <param name="MapNode"></param>
        public void Save(XmlDocument xd, XmlElement MapNode)
        {

			//create a xml node for each layer and serialise each into the rest of the save
			XmlElement		layers			= xd.CreateElement("layers");

			foreach(GridLayer layer in mLayers)
			{
                layer.Save(xd, layers);
			}
			
			//append our XmlLayersList to MapNode!
			MapNode.AppendChild(layers);
		}

		/// <summary>
		/// Expects the layers element to be the first child of MapNode. Existing layers are
		/// discarded before the new ones are read.
		/// </summary>
		public void Load(XmlElement MapNode, Level parent)
		{
			//go through each of the layers specified and get the subnodes that we need
			XmlElement						layers			= (XmlElement)MapNode.FirstChild;

			mLayers.Clear();
			XmlNodeList		layerList	= layers.GetElementsByTagName("layer");

			foreach(XmlElement	layerElement	in layerList)
			{
				GridLayer		newLayer = new GridLayer(mLevel);
				newLayer.Load(layerElement, parent);
				mLayers.Add(newLayer);
			}
		}

		#endregion saving and loading
		#region drawing

		public void Update(float TimeInterval)
		{
			foreach(GridLayer layer in mLayers)
			{
				// For each layer in turn, Update, collision and deferred processing all run before
				// the next layer starts.
				layer.Update(TimeInterval);
				layer.UpdateCollision(TimeInterval);
				layer.ProcessDeferred();
			}
		}
		
		/// <summary>
		/// Draws each layer in order from farthest layer to closest layer.
		/// </summary>
		/// <param name="screenRect">Bounds of the level 'screen'</param>
		/// <param name="worldOriginInScreenSpace">Offset of the level render (the world's origin in screenspace)</param>
		/// <param name="zoom">Zoom of the level render</param>
        public void Draw(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {

            Draw(null, screenRect, worldOriginInScreenSpace, zoom);

         }

        public void Draw(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {

	        //go through each of the layers in order and draw them
	        foreach(GridLayer layer in mLayers)
	        {
		        layer.Draw(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, Color.White, false);
            }
		}
		#endregion drawing

		#region general queries

		/// <summary>
		/// Total number of layers in this level
		/// </summary>
		public int NumLayers
		{
			get { return mLayers.Count; }
		}

		public GridLayer Layer(int layer)
		{
			// Returns null for an index past the end, but a negative index still throws. Callers
			// that use the result straight away will throw on null.
			if (layer >= mLayers.Count)
				return null;

			return mLayers[layer];
		}

		public bool	IsInGridTile(int gridX, int gridY, int layer)
		{
			if (gridX >= 0 && gridX < Layer(layer).Width &&
				gridY >= 0 && gridY < Layer(layer).Height)
			{
				return true;
			}

			return false;	//out of range of tile indexing
		}

		public bool	IsInGridWorld(int pixX, int pixY, int layer)
		{
			// Pixel bounds are the layer size times the tile size. For example, 32 tiles of 16
			// pixels gives a valid X range of 0 to 511.
			if (pixX >= 0 && pixX < Layer(layer).Width * Layer(layer).TileSet.TileWidth
				&& pixY >= 0 && pixY < Layer(layer).Height * Layer(layer).TileSet.TileHeight)
			{
				return true;
			}

			return false;	//out of range of world location
		}

		public bool	IsInGridWorld(PointF position, int layer)
		{
			if (position.X >= 0 && position.X < Layer(layer).Width * Layer(layer).TileSet.TileWidth
				&& position.Y >= 0 && position.Y < Layer(layer).Height * Layer(layer).TileSet.TileHeight)
			{
				return true;
			}

			return false;	//out of range of world location
		}



		#endregion general queries

		#region tile - index based location

		public LevelTile GetTile(int gridX, int gridY, int layer)
		{
			return mLayers[layer].GetTile(gridX, gridY);
		}

		public LevelTile GetTileAtWorld(int pixelX, int pixelY, int layer)
		{
			// Returns null when the pixel is outside the layer, unlike GetTile, which does no
			// bounds check.
			if (!IsInGridWorld(pixelX, pixelY, layer)) return null;
			return mLayers[layer].GetTile(pixelX / Layer(layer).TileSet.TileWidth, pixelY / Layer(layer).TileSet.TileHeight);
		}

		public int GetTileTypeTile(int gridX, int gridY, int layer)
		{
			if(!IsInGridTile(gridX, gridY, layer))
				return -1;	//none

			return mLayers[layer].GetTile(gridX, gridY).mIndex;
		}

		public int GetTileTypeWorld(int pixX, int pixY, int layer)
		{
			if(!IsInGridWorld(pixX, pixY, layer))
				return -1;	//none
			
			return mLayers[layer].GetTile(pixX / Layer(layer).TileSet.TileWidth, pixY / Layer(layer).TileSet.TileHeight).mIndex;
		}

		public int GetTileTypeWorld(PointF position, int layer)
		{
			if(!IsInGridWorld(position, layer))
				return -1;	//none
			
			// The cast truncates toward zero; the bounds check above ensures the position is not
			// negative.
			return mLayers[layer].GetTile((int)(position.X / Layer(layer).TileSet.TileWidth), (int)(position.Y / Layer(layer).TileSet.TileHeight)).mIndex;
		}

		/// <summary>
		/// Does no bounds check, so the pixel must lie inside the layer.
		/// </summary>
		public bool IsSolidWorld(int pixX, int pixY, int layer)
		{
			//convert screen space pixel into tile space
			int tileWorldX		= pixX / Layer(layer).TileSet.TileWidth;
			int tileWorldY		= pixY / Layer(layer).TileSet.TileHeight;

			return IsSolidTile(tileWorldX, tileWorldY, layer);
		}

		public bool IsSolidWorld(Rectangle collisionRect, int layer)
		{
			//convert ragne into tile space, up to the tiles of its last pixel: Right and Bottom lie one past it
			Rectangle	tileBox			= WorldToTile(new Rectangle(collisionRect.X, collisionRect.Y, collisionRect.Width - 1, collisionRect.Height - 1), layer);

			//just job through each tile within the range of the rectangle
			for(int i = tileBox.Top; i <= tileBox.Bottom; i++)
			{
				for(int j = tileBox.Left; j <= tileBox.Right; j++)
				{
					if(IsSolidTile(j, i, layer))
						return true;
				}
			}
			
			//no tile collided
			return false;
		}

		//convert the world rectangle into tilespace
		public Rectangle WorldToTile(Rectangle WorldRect, int layer)
		{
			Rectangle	result = new Rectangle(	WorldRect.Left	/ Layer(layer).TileSet.TileWidth,
												WorldRect.Top	/ Layer(layer).TileSet.TileHeight,
												0, 0);

			result.Width					= WorldRect.Right	/ Layer(layer).TileSet.TileWidth - result.X;	//at int boundary; leftmost

			result.Height					= WorldRect.Bottom	/ Layer(layer).TileSet.TileHeight - result.Y;	//at int bounary; topmost

			return result;
		}

		/// <summary>
		/// The tile counts as solid when any of its edges is solid.
		/// </summary>
		public bool IsSolidTile(int x, int y, int layer)
		{
			return ((mLayers[layer].GetTile(x, y).mSolid & LevelTile.SolidEdges.All) != 0);
		}


		#endregion tile - index based location
		#region sprite and draw based functions

		public void DrawLayer(int layer, Rectangle screenRect, Point offset, float zoom, Color color, bool DrawSolids)
		{
			//draw a layer to the surface provided
			DrawLayer(layer, null, screenRect, offset, zoom, color, DrawSolids);
		}

        public void DrawLayer(int layer, Surface destinationSurface, Rectangle screenRect, Point offset, float zoom, Color color, bool DrawSolids)
        {
            //draw a layer to the surface provided
            if (layer < 0 || layer >= mLayers.Count)
                return;

            Layer(layer).Draw(destinationSurface, screenRect, offset, zoom, color, DrawSolids);
        }
       
		#endregion sprite and draw based functions

		#region diff functions

		/// <summary>
		/// Iterates over this grid's layers and sizes, so testGrid must have at least as many
		/// layers, each at least as large.
		/// </summary>
		public bool IsEqualTo(LevelGrid testGrid)
		{
			//go through each layer, then each tile and make sure they are identical
			for(int l = 0; l < mLayers.Count; l++)
			{
				for(int	i = 0; i < Layer(l).Height; i++)
				{
					for(int j = 0; j < Layer(l).Width; j++)
					{
						if(testGrid.GetTile(j, i, l).IsEqualTo(GetTile(j, i, l)) == false)
						{
							return false;
						}
					}
				}
			}

			return true;
		}
		#endregion diff functions

		#region reordering layers
		public void SwapLayers(int layer1, int layer2)
		{
			if (layer1 == layer2) return;

			bool layer1OutOfRange = false;
			if (layer1 < 0 || layer1 >= mLayers.Count)
			{
				layer1OutOfRange = true;
			}

			bool layer2OutOfRange = false;
			if (layer2 < 0 || layer2 >= mLayers.Count)
			{
				layer2OutOfRange = true;
			}

			if (layer1OutOfRange || layer2OutOfRange) return;

			GridLayer g1 = Layer(layer1);
			GridLayer g2 = Layer(layer2);
			// This removes g1 by reference, which shifts the indexes, so the inserts and removals
			// must happen in this order to end with the two layers exchanged.
			mLayers.Remove(g1);
			mLayers.Insert(layer1, g2);
			mLayers.RemoveAt(layer2);
			mLayers.Insert(layer2, g1);
		}

		#endregion reordering layers

        public void LoadResources()
        {
            foreach (GridLayer layer in mLayers)
            {
                layer.LoadResources();
            }
        }
    }
}
