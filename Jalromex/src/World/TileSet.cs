/*
 * Cuts a texture into a grid of equal-sized tiles and keeps a default LevelTile record for each
 * tile, and reads or writes that setup as a .tileset XML file under Program.DataPath. Load,
 * CreateFromTexture and SetTileSize all follow the same steps: set tile sizes, derive the grid
 * from the surface size, then call Initialise. Initialise rebuilds the default tile array, so any
 * per-tile data set earlier is lost. Load then overwrites only the tiles listed in the file.
 * GetTileSourceRect maps a tile index to its pixel rectangle in the texture using the same grid
 * width.
 */
using System;
using SdlDotNet.Graphics;
using System.Xml;
using System.IO;
using System.Drawing;

namespace Jalromex.World
{
	public class TileSet
	{
		bool						mInitialised	= false;
		public bool Initialised { get { return mInitialised; } }
		Jalromex.Drawing.GLSprite		mSprite;
		public Drawing.GLSprite		Sprite { get { return mSprite; } }
		Surface						mSurface;
		public Surface				Surface { get { return mSurface; } }
		string						mTextureName;
		public string				TextureName { get { return mTextureName; } }
		int mTileSetWidth;
		public int Width { get { return mTileSetWidth; } }
		int mTileSetHeight;
		public int Height { get { return mTileSetHeight; } }
		int mNumTiles;
		public int NumTiles { get { return mNumTiles; } }
		int mTileSizeX;
		public int TileWidth { get { return mTileSizeX; } }
		int mTileSizeY;
		public int TileHeight { get { return mTileSizeY; } }
		LevelTile[]					mDefaultTileData;

		public TileSet()
		{
		}
		
		#region DUPLICATE
		
		public void CopyFrom(TileSet source)
		{
			if (source.Initialised)
			{
				mSurface	= source.Surface.CreateResizedSurface();
				mSprite		= new Drawing.GLSprite(mSurface);
				mSprite.Check();
				mTextureName	= source.TextureName;
				mTileSizeX	= source.TileWidth;
				mTileSizeY	= source.TileHeight;
				mTileSetWidth	= source.Width;
				mTileSetHeight	= source.Height;
				mNumTiles		= source.NumTiles;
				// Initialise has to come before the loop because it allocates mDefaultTileData;
				// the loop then replaces the fresh defaults with the source's tile data.
				Initialise(mNumTiles);
				for(int i=0;i<mNumTiles;i++)
					mDefaultTileData[i].Set(source.GetTileData(i));
			}
			else
			{
				mSurface		= null;
				mSprite			= null;
				mTextureName	= null;
				mTileSizeX		= 0;
				mTileSizeY		= 0;
				mTileSetWidth	= 0;
				mTileSetHeight	= 0;
				mNumTiles		= 0;
				// In this branch the instance reports itself as not initialised.
				mInitialised	= false;
			}
		} // end of CopyFrom() method

		/// <summary>
		/// Compares only the texture name and the grid and tile dimensions, so two tilesets that
		/// differ only in per-tile health or solidity count as equal.
		/// </summary>
		public bool DiffersFrom(TileSet tileSet)
		{
			if (tileSet.TextureName!=this.mTextureName) return true;
			if (tileSet.TileWidth!=this.mTileSizeX) return true;
			if (tileSet.TileHeight!=this.mTileSizeY) return true;
			if (tileSet.Width!=this.mTileSetWidth) return true;
			if (tileSet.Height!=this.mTileSetHeight) return true;
			if (tileSet.NumTiles!=this.mNumTiles) return true;
			return false;
		} // end of DiffersFrom() method





		#endregion DUPLICATE

		// LOAD/SAVE METHODS	-	XML
		public void Load(string sFilename)
		{
			// The extension is appended when it is missing, so "grass" and "grass.tileset" name
			// the same file.
			if (!sFilename.EndsWith(".tileset"))
			{
				sFilename	+= ".tileset";
			}
			string dir		= Program.DataPath + sFilename;

			if(!File.Exists(dir))
			{
				// file doesn't exist
				throw new Exception("File not found.");
			}
			// load xml file
			XmlDocument xd	= new XmlDocument();
			xd.Load(Program.DataPath + sFilename);
			XmlNodeList list;
			string temp;
			int tileindex = 0;

			// load XML file
			list = xd.GetElementsByTagName("texture");
			// More than one texture element throws, because a tileset draws from a single texture
			// surface.
			if (list.Count>1) throw new Exception("Too many textures");
			XmlElement item = (XmlElement) list.Item(0);
			temp				= item.GetAttribute("filename");
			mTextureName		= temp;
			mSurface			= new Surface(Program.DataPath + mTextureName);
			mSprite				= new Drawing.GLSprite(mSurface);

			list = xd.GetElementsByTagName("info");
			if (list.Count>1) throw new Exception("Too much info. Only one info tag please");
			item				= (XmlElement) list.Item(0);
			temp				= item.GetAttribute("tilesizex");
			mTileSizeX			= int.Parse(temp);
			temp				= item.GetAttribute("tilesizey");
			mTileSizeY			= int.Parse(temp);
			
			// now go create the arrays with this data
			mTileSetWidth		= mSurface.Width/mTileSizeX;
			// Integer division drops partial tiles at the edges; for example, a 100x64 texture
			// with 32x32 tiles gives a grid 3 wide and 2 high.
			mTileSetHeight		= mSurface.Height/mTileSizeY;
			// For example, a 256x128 texture with 32x32 tiles gives 8 x 4 = 32 tiles.
			mNumTiles			= mTileSetWidth*mTileSetHeight;
			Initialise(mNumTiles);	//already does this..

			// for every tile, open the data and store
			list	= xd.GetElementsByTagName("tiledata");
			// Tiles with no tiledata element keep the defaults from Initialise. An index outside
			// 0..mNumTiles-1 throws an IndexOutOfRangeException.
			foreach (XmlElement tiledata in list)
			{
				item				= tiledata;
				temp				= item.GetAttribute("index");
				tileindex			= int.Parse(temp);
				// Flip, rotation and timer are not stored in the file, so every loaded tile starts
				// unflipped, unrotated and with a zero timer.
				mDefaultTileData[tileindex].mFlipX		= false;
				mDefaultTileData[tileindex].mFlipY		= false;
				mDefaultTileData[tileindex].mHealth		= int.Parse(item.GetAttribute("hp"));
				mDefaultTileData[tileindex].mRotation	= 0;
				mDefaultTileData[tileindex].mSolid		=
					(LevelTile.SolidEdges) int.Parse(item.GetAttribute("solid"));
				mDefaultTileData[tileindex].mTimer		= 0;
				mDefaultTileData[tileindex].mIndex		= tileindex;
			} // end of for each
		} // end of Load() method

		public XmlDocument CreateNewXMLDocument(string filename)
		{
			XmlDocument xd = new XmlDocument();
			XmlAttribute attr = null;
			xd.AppendChild(xd.CreateXmlDeclaration("1.0","",""));
			xd.AppendChild(xd.CreateElement("tileset"));
			attr = xd.CreateAttribute("name");
			// The name is the filename cut at its first '.'. Save always adds ".tileset" before
			// calling this, so a '.' is present there.
			attr.Value = filename.Substring(0,filename.IndexOf('.'));
			xd.DocumentElement.Attributes.Append(attr);
			return xd;
		} // end of CreateNewXMLDocument() method

		public void Save()
		{
			Save(null);
		} // end of Save() method

		public void Save(string sFilename)
		{
			if (sFilename==null)
			{
				// With no filename, the file is named after the texture path without its
				// extension, so "gfx\tiles.png" saves as "gfx\tiles.tileset".
				sFilename		= GetFilenameFromTexturename(true);
			}
			if (!sFilename.EndsWith(".tileset"))
			{
				sFilename	+= ".tileset";
			}
			XmlDocument xd = CreateNewXMLDocument(sFilename);
			XmlElement root = xd.DocumentElement;
			XmlElement texture	= xd.CreateElement("texture");
			XmlAttribute attr	= xd.CreateAttribute("filename");
			attr.Value			= mTextureName;
			texture.Attributes.Append(attr);
			root.AppendChild(texture);

			// general info
			XmlElement tileSetInfo = xd.CreateElement("info");
			attr = xd.CreateAttribute("tilesizex");
			attr.Value = mTileSizeX.ToString();
			tileSetInfo.Attributes.Append(attr);
			attr = xd.CreateAttribute("tilesizey");
			attr.Value = mTileSizeY.ToString();
			tileSetInfo.Attributes.Append(attr);
			root.AppendChild(tileSetInfo);

			// individual tile info
			for(int i = 0; i<mNumTiles; i++)
			{
				XmlElement tiledata	= xd.CreateElement("tiledata");
				attr = xd.CreateAttribute("index");
				attr.Value = i.ToString();
				tiledata.Attributes.Append(attr);
				attr = xd.CreateAttribute("hp");
				attr.Value = mDefaultTileData[i].mHealth.ToString();
				tiledata.Attributes.Append(attr);
				attr = xd.CreateAttribute("solid");
				attr.Value = ((int) mDefaultTileData[i].mSolid).ToString();
				tiledata.Attributes.Append(attr);
				root.AppendChild(tiledata);
			}

			xd.Save(Program.DataPath + sFilename);
		} // end of Save() method

		/// <summary>
		/// Splits on '.' and keeps the first piece. For "gfx\tiles.png", withPath gives "gfx\tiles"
		/// and otherwise "tiles". When there is no separator, LastIndexOfAny returns -1, so the +1
		/// keeps the whole name.
		/// </summary>
		public string GetFilenameFromTexturename(bool withPath)
		{
			string[] filenameBits = this.mTextureName.Split('.');
			
			if (withPath)
			{
				return filenameBits[0];
			}
			char[] separatorchars = {'\\','/'};
			string minusPath	= filenameBits[0].Substring(
				filenameBits[0].LastIndexOfAny(separatorchars)+1);
			return minusPath;
		} // end of GetFilenameFromTexturename() method

		// TEXTURE, TILE INFO GETTERS/SETTERS

		private void Initialise(int numTiles)
		{
			// initialise the array of tile data
			mDefaultTileData		= new LevelTile[numTiles];
			for (int i=0;i<numTiles;i++)
			{
				mDefaultTileData[i]		= new LevelTile();
				mDefaultTileData[i].mFlipX		= false;
				mDefaultTileData[i].mFlipY		= false;
				mDefaultTileData[i].mHealth		= 3;
				mDefaultTileData[i].mRotation	= 0;
				// Tile index 1 defaults to solid on all edges and every other tile to not solid;
				// all tiles start with health 3.
				mDefaultTileData[i].mSolid		= i==1?LevelTile.SolidEdges.All:LevelTile.SolidEdges.None;
				mDefaultTileData[i].mTimer		= 0;
				mDefaultTileData[i].mIndex		= i;
			}
			mInitialised				= true;
		} // end of Initialise() method

		public LevelTile GetTileData(int tileIndex)
		{
			return mDefaultTileData[tileIndex];
		} // end of GetTileData() method

		public Rectangle GetTileSourceRect(int tileIndex)
		{
			// Negative indices give an empty rectangle. There is no upper bound check, so an index
			// past the grid gives a rectangle outside the texture.
			if (tileIndex<0) return new Rectangle(0,0,0,0);
			// Worked example: index 10 in an 8-wide grid of 32x32 tiles is column 10 % 8 = 2 and
			// row 10 / 8 = 1, giving (64, 32, 32, 32).
			Rectangle rect = new Rectangle(
				((tileIndex % mTileSetWidth) * mTileSizeX),
				((tileIndex / mTileSetWidth) * mTileSizeY),
				mTileSizeX,
				mTileSizeY
				);
			return rect;
		} // end of GetTileSourceRect() method

		/// <summary>
		/// Needs mSurface to be loaded first. It rebuilds the grid and resets all per-tile data to
		/// defaults, and a zero size throws a DivideByZeroException.
		/// </summary>
		public void SetTileSize(int tileWidth, int tileHeight)
		{
			mTileSizeX		= tileWidth;
			mTileSizeY		= tileHeight;
			// now go create the arrays with this data
			mTileSetWidth		= mSurface.Width/mTileSizeX;
			mTileSetHeight		= mSurface.Height/mTileSizeY;
			mNumTiles			= mTileSetWidth*mTileSetHeight;
			Initialise(mNumTiles);	//already does this..
		} // end of SetTileSize() method

		/// <summary>
		/// Loads the image, builds the sprite and derives the grid from the image size. Tile data
		/// gets only the defaults from Initialise, so per-tile values must be set afterwards.
		/// </summary>
		public void CreateFromTexture(string filename, int tileWidth, int tileHeight)
		{
			mSurface		= new Surface(Program.DataPath + filename);
			mSprite			= new Drawing.GLSprite(mSurface);
			mSprite.Check();
			mTextureName	= filename;
			mTileSizeX		= tileWidth;
			mTileSizeY		= tileHeight;
			// now go create the arrays with this data
			mTileSetWidth		= mSurface.Width/mTileSizeX;
			mTileSetHeight		= mSurface.Height/mTileSizeY;
			mNumTiles			= mTileSetWidth*mTileSetHeight;
			Initialise(mNumTiles);	//already does this..
		}	// end of CreateFromTexture() method

	} // end of class
} // end of namespace
