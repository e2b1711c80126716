using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using SdlDotNet.Graphics;
using SdlDotNet.Core;
using SdlDotNet.Input;

using Tao.OpenGl;

using Jalromex.Entities;

namespace Jalromex.World
{
    public class GridLayer
    {
        private struct ListGenerationParameters
        {
            public bool SupportDisplayLists;    // no version check because DL is EOL in OpenGL 3.1
            public bool SupportVertexArrays;    // EOL in OpenGL 3.1
            public bool SupportVertexBufferObjects;   // 1.5
            public bool Generated;
            public int ListID;
            public int SolidsListID;
            public int[] VBOIDs;
        }
        private Level mLevel;
        public Level Level
        {
            get { return mLevel; }
        }
        // Current size of the level in tiles.
        private int mWidth;
        private int mHeight;
        // Display list, if supported
        private ListGenerationParameters mDisplayList;

        public GridLayer( Level level )
        {
            mLevel = level;
            mDisplayList.Generated = false;
            mDisplayList.ListID = -1;
            mDisplayList.SolidsListID = -1;
            mDisplayList.SupportVertexBufferObjects = false;
            mDisplayList.SupportVertexArrays = false;
            mDisplayList.SupportDisplayLists = true;
            // Check which drawing techniques the driver offers
            mDisplayList.SupportVertexBufferObjects = Gl.glGetString( Gl.GL_EXTENSIONS ).Contains( "GL_ARB_vertex_buffer_object" );
            mDisplayList.SupportVertexArrays = Gl.glGetString( Gl.GL_EXTENSIONS ).Contains( "GL_EXT_vertex_array" );
            if( mDisplayList.SupportVertexBufferObjects )
            {
                // Buffer ids are only allocated when the driver offers buffer objects; DrawInit
                // fills them with two names.
                mDisplayList.VBOIDs = new int[2];
            }
        }

        // Width of the layer in tiles
        public int Width
        {
            get { return mWidth; }
        }

        // Height of the layer in tiles
        public int Height
        {
            get { return mHeight; }
        }

        #region members_for_vertex_arrays
        public struct vertex
        {
            public float x, y, z;
        }
        public vertex[] mVerts = null;
        int mQuadCounter = 0;

        public struct texcoord
        {
            public float u, v;
        }
        public texcoord[] mTexCoords = null;

        public struct colour
        {
            public float r, g, b, a;
        }
        public colour[] mColours = null;
        #endregion

        private LevelTile[,] mGrid = null;

        private TileSet mTileSet = new TileSet();

        public TileSet TileSet
        {
            get { return mTileSet; }
            set
            {
                mTileSet = value;
                OnTileSetUpdated();
            }
        }

        // The name of the tileset; this is the only thing saved to the map file.
        private string mTileSetName = "";

        // Updates tileSetName based on the loaded texture name.
        public void OnTileSetUpdated()
        {
            // The saved name comes from the texture file name of the current tileset.
            mTileSetName = this.TileSet.GetFilenameFromTexturename( true );
        }

        // The triggers present in this layer
        // Layers the entities can reside on.
        // Triggers and entities on this layer.
        private List<Trigger> mTriggers = new List<Trigger>();
        private List<Entity> mEntities = new List<Entity>();
        private List<Entity> mDeferredAdditions = new List<Entity>();
        private List<Entity> mDeferredDeletions = new List<Entity>();

        // Useful when iterating over all entities in the scene
        public List<Entity> Entities
        {
            get { return mEntities; }
        }

        // Add a trigger to this layer
        public void AddTrigger( Trigger trigger )
        {
            mTriggers.Add( trigger );
        }

        // Remove a trigger
        public void RemoveTrigger( Trigger trigger )
        {
            mTriggers.Remove( trigger );
        }

        /// <summary>
        /// <p>Adds new entities immediately to the GridLayer.</p>
        /// </summary>
        /// <param name="entity">The entity to add</param>
        public void AddEntity( Entity entity )
        {
            // add an entity to this layer
            mEntities.Add( entity );
        }

        /// <summary>
        /// <p>Call this if you need to add an Entity to this GridLayer during update.
        /// The entity will exist in the GridLayer but your other code may not be able to detect its existence.
        /// Passage of time for this entity will start at the next update.</p>
        /// </summary>
        /// <param name="entity">The entity to add</param>
        public void AddEntityDeferred( Entity entity )
        {
            // queue an entity to be added to this layer
            mDeferredAdditions.Add( entity );
        }

        /// <summary>
        /// <p>Removes an Entity immediately from this GridLayer.
        /// To avoid iterator problems when called from inside the Update()
        /// method, use RemoveEntityDeferred instead.</p>
        /// </summary>
        /// <param name="entity">Entity to be removed</param>
        public void RemoveEntity( Entity entity )
        {
            // remove an entity from this layer
            mEntities.Remove( entity );
        }

        /// <summary>
        /// <p>Removes an Entity from this GridLayer without immediately closing the Entity.
        /// It is safe to call from within Update() but don't rely on anything after calling this method.
        /// The Entity will be removed at the next Update().</p>
        /// </summary>
        /// <param name="entity">Entity to be removed</param>
        public void RemoveEntityDeferred( Entity entity )
        {
            // queue an entity to be removed from this layer
            mDeferredDeletions.Add( entity );
        }

        /// <summary>
        /// <p>Grabs the first active entity that intersects
        /// the screen position</p>
        /// </summary>
        /// <param name="pixX">Screen X position to be checked</param>
        /// <param name="pixY">Screen Y position to be checked</param>
        /// <returns>Entity or null</returns>
        public Entity GetFirstEntity( int pixX, int pixY)
        {
            foreach (Entity each in mEntities)
            {
                // Next
                if (each.Active == false)
                    continue;
                // Check if we want this one
                if (each.Intersects(pixX, pixY) == true)
                {
                    // Yep
                    return each;
                }
            }
            // Nope
            return null;
        }

        /// <summary>
        /// <p>Grabs an active entity that intersects the screen position,
        /// traveling from the previous entity supplied to the next one</p>
        /// </summary>
        /// <param name="pixX">Screen X position to be checked</param>
        /// <param name="pixY">Screen Y position to be checked</param>
        /// <returns>Entity or null</returns>
        public Entity GetNextEntity(Entity previousEntity, int pixX, int pixY)
        {
            Entity firstMatch = null;
            Boolean gotPrevious = false;

            // Matches are taken in list order; after the last match the search wraps to the first
            // match, so repeated calls cycle through all hits at the point.
            foreach (Entity each in mEntities)
            {
                // Next
                if (each.Active == false)
                    continue;
                // Check if we want this one
                if (each.Intersects(pixX, pixY) == true)
                {
                    // The first match is kept so that a missing or last previousEntity still gives
                    // an entity, or null when nothing is hit.
                    if (firstMatch == null)
                        firstMatch = each;
                    // See if we already found the previous one
                    if (each == previousEntity)
                    {
                        // We did
                        gotPrevious = true;
                    }
                    // ...we did not find the previous one yet...
                    else
                    {
                        // If we already found the last one, return this one
                        if (gotPrevious == true)
                            return each;
                    }
                }
            }
            // ...we didn't find another one after the first
            // Grab the first matching entity if we have it
            return firstMatch;
        }

        /// <summary>
        /// Gets the first entity found to collide with the supplied Rectangle with exclusion
        /// </summary>
        /// <param name="Box">Rectangle reference for hit test</param>
        /// <returns>Entity reference or null</returns>
        public Entity GetFirstEntity( Rectangle rect, Entity toIgnore )
        {
            foreach( Entity each in mEntities )
            {
                // Next if not Active
                if( each.Active == false )
                    continue;
                // Ignore toIgnore reference
                if( each == toIgnore )
                    continue;
                // See if it's a hit
                if( each.Intersects( rect ) == true )
                {
                    // Yep
                    return each;
                }
            }
            // Nope
            return null;

        }

        /// <summary>
        /// Gets all entities of a different type intersecting with the given rectangle and ignores "toIgnore" and "null" entities.
        /// </summary>
        /// <param name="rect">The rectangle checked against all entities</param>
        /// <param name="toIgnore">Entity reference to ignore</param>
        /// <returns>The list of entities that collide.</returns>
        public List<Entity> FindAllEntities( Rectangle rect, Entity toIgnore )
        {
            List<Entity> entities = new List<Entity>();

            foreach( Entity each in mEntities )
            {
                if( each.Active
                    && each != toIgnore
                    && each.Type != toIgnore.Type
                    && each.Intersects( rect ) == true )
                {
                    entities.Add( each );
                }
            }
            return entities;
        }

        /// <summary>
        /// Gets the NEXT entity to collide with the supplied Rectangle with exclusion
        /// </summary>
        /// <param name="Box">Rectangle reference for hit test</param>
        /// <returns>Entity reference or null</returns>
        public Entity GetNextEntity(Entity previousEntity, Rectangle rect, Entity toIgnore)
        {
            Entity firstMatch = null;
            Boolean gotPrevious=false;

            // Same cycling order as the point version, but toIgnore is never returned.
            foreach (Entity each in mEntities)
            {
                // Next if not Active
                if (each.Active == false)
                    continue;
                // Ignore toIgnore reference
                if (each == toIgnore)
                    continue;
                // See if it's a hit
                if (each.Intersects(rect) == true)
                {
                    if ( firstMatch == null )
                        firstMatch = each;
                    // See if we already found the previous one
                    if ( each == previousEntity )
                    {
                        gotPrevious = true;
                    }
                    else
                    {
                        // If we already found the last one, return this one
                        if ( gotPrevious == true )
                            return each;
                     }
               }
            }
            return firstMatch;
        }

        public void YSortEntities()
        {
            // Two different entities at the same Y compare as equal, so their order after
            // sorting is not fixed.
            mEntities.Sort( mYSortEntity );
        }

        YSortEntity mYSortEntity = new YSortEntity();

        class YSortEntity : IComparer<Entity>
        {
            public int Compare( Entity x, Entity y )
            {
                // A null entity sorts before any non-null entity.
                if( x == y ) return 0;
                if( x == null ) return -1;
                if( y == null ) return 1;
                if( y.Position.Y == x.Position.Y ) return 0;
                if( y.Position.Y < x.Position.Y )
                    return 1;
                else
                    return -1;
            }
        }

        // Allocates new space for a given level size, and copies over the data
        // that we have
        public void SetSize( int width, int height )
        {
            // Make space for new level
            LevelTile[,] newGrid = new LevelTile[width, height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Every cell gets its own tile so that later Set calls copy values in and no
                    // two cells share a tile.
                    newGrid[x, y] = new LevelTile();
                }
            }

            // The first sizing has nothing to copy, so the fresh grid is taken as it is.
            if (mGrid == null)
            {
                // We don't have any level so we're completely happy
                mGrid = newGrid;
            }
            else
            {
                // Copy old stuff into new space
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        // Ensure don't copy out of range
                        if (x < mWidth && y < mHeight)
                        {
                            newGrid[x, y].Set( mGrid[x, y] );
                        }
                    }
                }
                // switch to our new bigger space
                mGrid = newGrid;
            }

            // save new size
            mWidth = width;
            mHeight = height;
            // Vertex buffers are sized per tile, so they are rebuilt on every resize; the draw
            // paths write into them without bounds checks.
            if ( mDisplayList.SupportVertexArrays || mDisplayList.SupportVertexBufferObjects )
            {
                // Each tile can need up to 12 vertices, as the solid-edge overlay writes four
                // triangles of three, so a 10 by 8 layer reserves 960 vertices and colours.
                mVerts = new vertex[width * height * 12];
                // The texture array holds only four entries per tile because only the quad pass
                // writes texture coordinates; the triangle pass disables that array.
                mTexCoords = new texcoord[width * height * 4];
                mColours = new colour[width * height * 12];
            }
        }

        #region solids

        #region collisions

        public bool IsSolidWorld( int pixX, int pixY, LevelTile.SolidEdges edgeMask )
        {
            // Convert to grid pos
            int gridX = pixX / this.TileSet.TileWidth;
            int gridY = pixY / this.TileSet.TileHeight;

            return IsSolidTile( gridX, gridY, edgeMask );
        }

        public bool IsSolidWorld( Rectangle collisionRect, LevelTile.SolidEdges edgeMask )
        {
            // Now check if we're colliding with a non-passable tile more towards the
            // direction of movement
            // Right and Bottom lie one past the rectangle, so the tiles are taken up to those of
            // its last pixel.
            Rectangle tileRect = WorldToTile( new Rectangle( collisionRect.X, collisionRect.Y, collisionRect.Width - 1, collisionRect.Height - 1 ) );
            // The loops use <= because WorldToTile gives a rectangle whose Right and Bottom are
            // the last covered tile, not one past it.
            for( int y = tileRect.Top; y <= tileRect.Bottom; ++y )
            {
                for( int x = tileRect.Left; x <= tileRect.Right; ++x )
                {
                    if( IsSolidTile( x, y, edgeMask ) )
                        return true;
                }
            }
            return false;
        }

        public Rectangle WorldToTile( Rectangle WorldRect )
        {
            // Integer division truncates toward zero, so negative world coordinates fall into tile
            // 0 rather than tile -1.
            Rectangle tileRect = new Rectangle( WorldRect.Left / this.TileSet.TileWidth,
                                                WorldRect.Top / this.TileSet.TileHeight, 0, 0 );
            // With 16 pixel tiles, a world rectangle from x 10 to 40 gives tile X 0 and width
            // 40/16 - 0 = 2, so tiles 0 to 2 are covered.
            tileRect.Width = ( WorldRect.Right / this.TileSet.TileWidth ) - tileRect.X;
            tileRect.Height = ( WorldRect.Bottom / this.TileSet.TileHeight ) - tileRect.Y;
            return tileRect;
        }

        public bool IsSolidTile( int x, int y, LevelTile.SolidEdges edgeMask )
        {
            // Every bit in edgeMask must be set on the tile, not just one; a mask of Top and Left
            // is solid only where both edges are solid.
            return ( GetTile( x, y ).mSolid & edgeMask ) == edgeMask;
        }

        #endregion

        #region test collisions
        // if you start on a passable tile and step by less then a screen will you be able to find the solid tile you collided with
        public int TestCollisionLineV( int x, int ystart, int yend, LevelTile.SolidEdges edgeMask )
        {
            // was test funtion for collision detection
            for( int y = ystart ; y <= yend ; ++y )
            {
                if( IsSolidWorld( x, y, edgeMask ) )
                    return y;
            }
            return yend;
        }

        // if you start on a passable tile and step by less then a screen will you be able to find the solid tile you collided with
        public int TestCollisionLineH( int y, int xstart, int xend, LevelTile.SolidEdges edgeMask )
        {
            for( int x = xstart; x <= xend; ++x )
            {
                if( IsSolidWorld( x, y, edgeMask ) )
                    return x;
            }
            return xend;
        }
        #endregion

        #region world coordinates

        public LevelTile GetTileAtWorld( float worldX, float worldY )
        {
            int gridX = (int)( worldX / this.TileSet.TileWidth );
            int gridY = (int)( worldY / this.TileSet.TileHeight );
            return GetTile( gridX, gridY );
        }

        public Point WorldToTile( float worldX, float worldY )
        {
            int gridX = (int)( worldX / this.TileSet.TileWidth );
            int gridY = (int)( worldY / this.TileSet.TileHeight );
            return new Point( gridX, gridY );
        }

        public Point WorldToTile( Vector worldPos )
        {
            return WorldToTile( worldPos.X, worldPos.Y );
        }

        #endregion
        #endregion

        #region tiles
        /// <summary>
        /// Gets the tile given grid coordinates
        /// </summary>
        /// <param name="gridPoint">Grid coordinates</param>
        public LevelTile GetTile( Point gridPoint )
        {
            return GetTile( gridPoint.X, gridPoint.Y );
        }

        /// <summary>
        /// Gets the tile given grid coordinates
        /// may return null if out of bounds
        /// </summary>
        /// <param name="gridX">Grid x coordinate</param>
        /// <param name="gridY">Grid y coordinate</param>
        public LevelTile GetTile( int gridX, int gridY )
        {
            // Clamp coordinates to bounds
            if( gridX < 0 ) gridX = 0;
            if( gridY < 0 ) gridY = 0;
            // Clamping means a query outside the layer returns the nearest edge tile rather than
            // failing, so the border tiles extend without end for collision tests.
            if( gridX >= mWidth ) gridX = mWidth-1;
            if( gridY >= mHeight ) gridY = mHeight-1;
            // Return tile reference
            return mGrid[gridX,gridY];
        }

        /// <summary>
        /// This function directly transforms the map data array.
        /// If you intend to rotate a whole map instead of a single layer,
        /// call RotateLevel() then this function for each layer instead.
        /// RotateLevel() uses this function, but also swaps node locations
        /// and direction bits.
        /// </summary>
        /// <param name="counterClockwise">True to rotate counterclockwise instead of clockwise</param>
        public void Rotate( bool counterClockwise )
        {
            // The new grid swaps the dimensions: a layer 5 wide and 3 high becomes 3 wide and 5
            // high.
            LevelTile[,] newGrid = new LevelTile[Height, Width];

            //rotate the grid within itself
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    //Rotating clockwise. Destinguish the two cases, to avoid looping twice
                    if (!counterClockwise)
                    {
                        // Clockwise moves tile (i, j) to (Height-1-j, i); in a 5 by 3 grid tile
                        // (0,0) goes to (2,0).
                        int new_i = Height - 1;
                        newGrid[new_i - j, i] = new LevelTile();
                        newGrid[new_i - j, i].Set( mGrid[i, j] );
                        //rotate the tile 90 degrees cw : 0->1->2->3
                        newGrid[new_i - j, i].mRotation = newGrid[new_i - j, i].mRotation + 1;
                        if (newGrid[new_i - j, i].mRotation > 3)
                            newGrid[new_i - j, i].mRotation -= 4;
                    }
                    else
                    {
                        // Counterclockwise moves tile (i, j) to (j, Width-1-i); in a 5 by 3 grid
                        // tile (0,0) goes to (0,4).
                        int new_i = Width - 1;
                        newGrid[j, new_i - i] = new LevelTile();
                        newGrid[j, new_i - i].Set( mGrid[i, j] );
                        //rotate the tile 90 degrees ccw : 0->3->2->1
                        newGrid[j, new_i - i].mRotation = newGrid[j, new_i - i].mRotation - 1;
                        if (newGrid[j, new_i - i].mRotation < 0)
                            newGrid[j, new_i - i].mRotation += 4;
                    }
                }
            }
            mGrid = newGrid;

            // Width and Height read mWidth and mHeight, so the old width is held before the two
            // are swapped.
            int tempWidth = Width;
            mWidth = Height;
            mHeight = tempWidth;
        }

      
        public void FlipX()
        {
            LevelTile tempTile = new LevelTile();

            //flip the grid within itself
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    // Each column i is swapped with its mirror column; at the middle of an odd
                    // width x2 equals i and the tile is swapped with itself.
                    int x2 = Width - 1 - i;
                    // If we've reach the middle stop otherwise we'll flip it back again
                    if( x2 < i )
                        break;
                    // Swap tiles
                    tempTile.Set( mGrid[x2,j] );
                    mGrid[x2,j].Set( mGrid[i,j] );
                    mGrid[i,j].Set( tempTile );
                    // Change rotation
                    if( mGrid[x2,j].mRotation % 2 == 1 )
                    {
                        mGrid[x2,j].mFlipY = !mGrid[x2,j].mFlipY;
                    }
                    else
                    {
                        mGrid[x2,j].mFlipX = !mGrid[x2,j].mFlipX;
                    }
                    // When x2 equals i, both names refer to one tile already flipped above, so
                    // flipping it again would cancel the mirror.
                    if( x2 != i )
                    {
                        // The other tile of the swapped pair.
                        if( mGrid[i,j].mRotation % 2 == 1 )
                        {
                            mGrid[i,j].mFlipY = !mGrid[i,j].mFlipY;
                        }
                        else
                        {
                            mGrid[i,j].mFlipX = !mGrid[i,j].mFlipX;
                        }
                    }
                }
            }
        }

        public void FlipY()
        {
            LevelTile tempTile = new LevelTile();

            //flip the grid within itself
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                int y2 = Height - 1 - j;
                    // If we've reach the middle stop otherwise we'll flip it back again
                    if( y2 < j )
                        break;
                    // Swap tiles
                    tempTile.Set( mGrid[i,y2] );
                    mGrid[i,y2].Set( mGrid[i,j] );
                    mGrid[i,j].Set( tempTile );
                    // Change rotation
                    if( mGrid[i,y2].mRotation % 2 == 1 )
                    {
                        mGrid[i,y2].mFlipX = !mGrid[i,y2].mFlipX;
                    }
                    else
                    {
                        mGrid[i,y2].mFlipY = !mGrid[i,y2].mFlipY;
                    }
                    // The middle row of an odd height is a single tile and must be flipped only
                    // once.
                    if( y2 != j )
                    {
                        // The other tile of the swapped pair.
                        if( mGrid[i,j].mRotation % 2 == 1 )
                        {
                            mGrid[i,j].mFlipX = !mGrid[i,j].mFlipX;
                        }
                        else
                        {
                            mGrid[i,j].mFlipY = !mGrid[i,j].mFlipY;
                        }
                    }
                }
            }
        }
        #endregion
        
        public void SetAltered()
        {
            // Marks the cached display lists stale so the next Draw rebuilds them from the current
            // tiles.
            mDisplayList.Generated = false;
        }

        #region Load/Save & resources

        // Loads the tile set
        public void LoadTileset( string filename )
        {
            mTileSetName = filename;
            mTileSet = new TileSet();
            // An empty tileset name falls back to the tileset named default.
            if( mTileSetName != "" )
            {
                mTileSet.Load( mTileSetName );
            }
            else
            {
                // For levels that don't specify a tileset name, assume that
                // they were created using the standard tileset.
                mTileSet.Load("default");
            }
        }

        // Loads resources from disk
        public void LoadResources()
        {
            LoadTileset( mTileSetName );
        }

        // Loads a layer from file
        public void Load( XmlElement LayerNode, Level parent )
        {
            int width = Int32.Parse( LayerNode.GetAttribute("width") );
            int height = Int32.Parse( LayerNode.GetAttribute("height") );
            // Int32.Parse throws on a missing or non-numeric attribute before this check runs.
            if( width < 0 || height < 0 )
            {
                throw new FormatException( "Layer width and height must not be negative." );
            }
            mTileSetName = LayerNode.GetAttribute("tileset");
            // Adjust grid size
            SetSize( width, height );

            int x=0, y=0;
            XmlNodeList Tiles = LayerNode.GetElementsByTagName( "tile" );
            foreach( XmlElement TileElem in Tiles )
            {
                // Tiles are read row by row; after mWidth tiles the row advances, so a 4 wide
                // layer puts the fifth tile at (0,1).
                if( x == mWidth )
                {
                    y++;
                    x=0;
                }
                // Ignore tiles beyond the declared layer size
                if( x >= mWidth || y >= mHeight )
                    break;
                mGrid[x,y].Load( TileElem );
                x++;
            }

            string value;
            int ID, entityX, entityY;
            bool on;
            int type;
            XmlNodeList Entities;

            // Entities are only built when a parent level is given; with null only the tiles are
            // loaded.
            if( parent != null )
            {
                Entities = LayerNode.GetElementsByTagName( "entity" );
                foreach( XmlElement EntityNode in Entities )
                {
                    value = EntityNode.GetAttribute("id");
                    ID = Int32.Parse( value );

                    value = EntityNode.GetAttribute("x");
                    entityX = Int32.Parse( value );

                    value = EntityNode.GetAttribute("y");
                    entityY = Int32.Parse( value );

                    value = EntityNode.GetAttribute("on");
                    on = Boolean.Parse( value );

                    value = EntityNode.GetAttribute("type");
                    type = Int32.Parse( value );

                    Entity newEntity = parent.CreateEntitySetId( type, ID, entityX, entityY, on, this );

                    // A null result from CreateEntitySetId drops that entity silently, so an
                    // unknown type is skipped rather than failing the load.
                    if( newEntity != null )
                    {
                        mEntities.Add( newEntity );
                    }
                }
            }
        }

        // Saves a layer to flie
        public void Save( XmlDocument xd, XmlElement LayersNode )
        {
            XmlElement LayerElem = xd.CreateElement( "layer" );

            XmlAttribute LayerAtt = xd.CreateAttribute( "width" );
            LayerAtt.Value = mWidth.ToString();
            LayerElem.Attributes.Append( LayerAtt );

            LayerAtt = xd.CreateAttribute( "height" );
            LayerAtt.Value = mHeight.ToString();
            LayerElem.Attributes.Append( LayerAtt );

            LayerAtt = xd.CreateAttribute( "tileset" );
            // The tileset attribute is taken from the loaded texture name, not from mTileSetName,
            // so an unsaved name change is not written.
            LayerAtt.Value = mTileSet.GetFilenameFromTexturename( true );
            LayerElem.Attributes.Append( LayerAtt );

            // Tiles are written row by row, the same order Load reads them, so the two must stay
            // in step.
            for (int y = 0; y < mHeight; ++y)
            {
                for (int x = 0; x < mWidth;++x)
                {
                    // Save tile
                    mGrid[x,y].Save( xd, LayerElem );
                }
            }

            // write out entities
            foreach( Entity each in mEntities )
            {
                each.Save( xd, LayerElem );
            }

            LayersNode.AppendChild( LayerElem );
        }
        #endregion

        #region draw

        #region static
        /// <summary>
        /// Draws the given tile at the given screen position
        /// </summary>
        /// <param name="destinationSurface">Surface to draw on</param>
        /// <param name="screenPixX">X position in screen space</param>
        /// <param name="screenPixY">Y position in screen space</param>
        /// <param name="tile">Tile being drawn</param>
        /// <param name="zoom">Zoom level</param>
        /// <param name="color">Tile color</param>
        public void DrawTile( Surface destinationSurface,
                                     int screenPixX, int screenPixY,
                                     LevelTile tile, TileSet tileSet,
                                     float zoom, Color color )
        {
            // Get the tile number
            int tileNumber = tile.mIndex;

            // Don't draw if it's transparent
            if( tileNumber < 0  )
                return;
            

            // setup the source rectangle in the tile-set spritesheet
            Rectangle sourceRect = tileSet.GetTileSourceRect( tileNumber );
            // setup the destination rectangle on-screen
            //...allow zooming
            Rectangle destinationRect = new Rectangle( (int)( screenPixX * zoom ), (int)( screenPixY * zoom ),
                                                       (int)( tileSet.TileWidth * zoom ), (int)( tileSet.TileHeight * zoom ) );

            // Was going to move the LevelTile's rotation variable to TileSet, but we might want to rotate a single
            //  tile, or sprite, and then it would look dumb
            mTileSet.Sprite.DrawPrepare( sourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation );
            mTileSet.Sprite.DrawQuad( destinationRect );
        }

        /// <summary>
        /// Draws the given auto-tile-set collision tile solid regions rectangles at the given position on the screen
        /// </summary>
        /// <param name="destinationSurface">Surface to draw on</param>
        /// <param name="screenPixX">Position in screen space</param>
        /// <param name="screenPixY">Position in screen space</param>
        /// <param name="tile">Tile being drawn</param>
        /// <param name="zoom">Zoom level</param>
        public void DrawImmediateCollisionTile( Surface destinationSurface,
                                     int screenPixX, int screenPixY,
                                     LevelTile tile, TileSet tileSet,
                                     float zoom, Color color )
        {
            // setup the destination rectangle on-screen
            //...allow zooming
            Rectangle destinationRect = new Rectangle( (int)( screenPixX * zoom ), (int)( screenPixY * zoom ),
                                                       (int)( tileSet.TileWidth * zoom ), (int)( tileSet.TileHeight * zoom ) );

            // Center
            Gl.glColor4f( 0, 0, 0, 0 );
            // Each edge is one triangle from the transparent centre to the two corners of that
            // edge, so the colour fades toward the middle.
            Gl.glVertex3i( destinationRect.Left + destinationRect.Width / 2, destinationRect.Top + destinationRect.Height / 2, 0 );
            // Top
            if( ( tile.mSolid & LevelTile.SolidEdges.Top ) != 0 ) Gl.glColor4f( 1, 0, 0, 0.75f );
            Gl.glVertex3i( destinationRect.Left, destinationRect.Top, 0 );
            Gl.glVertex3i( destinationRect.Right, destinationRect.Top, 0 );
            // Center
            Gl.glColor4f( 0, 0, 0, 0 );
            Gl.glVertex3i( destinationRect.Left + destinationRect.Width / 2, destinationRect.Top + destinationRect.Height / 2, 0 );
            // Right
            if( ( tile.mSolid & LevelTile.SolidEdges.Right ) != 0 ) Gl.glColor4f( 1, 0, 0, 0.75f );
            Gl.glVertex3i( destinationRect.Right, destinationRect.Top, 0 );
            Gl.glVertex3i( destinationRect.Right, destinationRect.Bottom, 0 );
            // Center
            Gl.glColor4f( 0, 0, 0, 0 );
            Gl.glVertex3i( destinationRect.Left + destinationRect.Width / 2, destinationRect.Top + destinationRect.Height / 2, 0 );
            // Bottom
            if( ( tile.mSolid & LevelTile.SolidEdges.Bottom ) != 0 ) Gl.glColor4f( 1, 0, 0, 0.75f );
            Gl.glVertex3i( destinationRect.Right, destinationRect.Bottom, 0 );
            Gl.glVertex3i( destinationRect.Left, destinationRect.Bottom, 0 );
            // Center
            Gl.glColor4f( 0, 0, 0, 0 );
            Gl.glVertex3i( destinationRect.Left + destinationRect.Width / 2, destinationRect.Top + destinationRect.Height / 2, 0 );
            // Left
            if( ( tile.mSolid & LevelTile.SolidEdges.Left ) != 0 ) Gl.glColor4f( 1, 0, 0, 0.75f );
            Gl.glVertex3i( destinationRect.Left, destinationRect.Bottom, 0 );
            Gl.glVertex3i( destinationRect.Left, destinationRect.Top, 0 );
        }

        #region Drawing With VertexArrays

        /// <summary>
        /// Draws the given tile at the given screen position
        /// </summary>
        /// <param name="destinationSurface">Surface to draw on</param>
        /// <param name="screenPixX">X position in screen space</param>
        /// <param name="screenPixY">Y position in screen space</param>
        /// <param name="tile">Tile being drawn</param>
        /// <param name="zoom">Zoom level</param>
        /// <param name="color">Tile color</param>
        public void DrawTileVertexArray( Surface destinationSurface,
                                     int screenPixX, int screenPixY,
                                     LevelTile tile, TileSet tileSet,
                                     float zoom, Color color )
        {
            // Get the tile number
            int tileNumber = tile.mIndex;

            // Don't draw if it's transparent
            if( tileNumber < 0 )
                return;

            // setup the source rectangle in the tile-set spritesheet
            Rectangle sourceRect = tileSet.GetTileSourceRect( tileNumber );
            // setup the destination rectangle on-screen
            //...allow zooming
            RectangleF destinationRect = new RectangleF( screenPixX, screenPixY,
                                                       tileSet.TileWidth * zoom, tileSet.TileHeight * zoom );

            // Was going to move the LevelTile's rotation variable to TileSet, but we might want to rotate a single
            //  tile, or sprite, and then it would look dumb
            mTileSet.Sprite.DrawPrepare( sourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation );

            // Corners are specified clockwise . . .
            mTexCoords[mQuadCounter].u = mTileSet.Sprite.corners[0].X;
            mTexCoords[mQuadCounter].v = mTileSet.Sprite.corners[0].Y;

            mTexCoords[mQuadCounter+1].u = mTileSet.Sprite.corners[1].X;
            mTexCoords[mQuadCounter+1].v = mTileSet.Sprite.corners[1].Y;

            // The four texture corners follow the sprite's corner order, which already applies the
            // tile's flips and rotation.
            mTexCoords[mQuadCounter+2].u = mTileSet.Sprite.corners[2].X;
            mTexCoords[mQuadCounter+2].v = mTileSet.Sprite.corners[2].Y;

            mTexCoords[mQuadCounter+3].u = mTileSet.Sprite.corners[3].X;
            mTexCoords[mQuadCounter+3].v = mTileSet.Sprite.corners[3].Y;

            Single DEPTH = 0.0f;     // Probably what you want for 2D

            // Vertices go clockwise from the top left, in the same order as the texture corners
            // above.
            mVerts[mQuadCounter].x = destinationRect.Left;
            mVerts[mQuadCounter].y = destinationRect.Top;
            mVerts[mQuadCounter].z = DEPTH;      // It's a 2-d  vertex array

            mVerts[mQuadCounter+1].x = destinationRect.Right;
            mVerts[mQuadCounter+1].y = destinationRect.Top;
            mVerts[mQuadCounter+1].z = DEPTH;      // It's a 2-d  vertex array

            mVerts[mQuadCounter+2].x = destinationRect.Right;
            mVerts[mQuadCounter+2].y = destinationRect.Bottom;
            mVerts[mQuadCounter+2].z = DEPTH;      // It's a 2-d  vertex array

            mVerts[mQuadCounter+3].x = destinationRect.Left;
            mVerts[mQuadCounter+3].y = destinationRect.Bottom;
            mVerts[mQuadCounter+3].z = DEPTH;      // It's a 2-d  vertex array

            mColours[mQuadCounter].r = color.R/255.0f;
            mColours[mQuadCounter].g = color.G/255.0f;
            mColours[mQuadCounter].b = color.B/255.0f;
            mColours[mQuadCounter].a = color.A/255.0f;

            mColours[mQuadCounter+1] = mColours[mQuadCounter];
            mColours[mQuadCounter+2] = mColours[mQuadCounter];
            mColours[mQuadCounter+3] = mColours[mQuadCounter];


            mQuadCounter += 4;
        }

        /// <summary>
        /// Draws the given auto-tile-set collision tile solid regions rectangles at the given position on the screen
        /// </summary>
        /// <param name="destinationSurface">Surface to draw on</param>
        /// <param name="screenPixX">Position in screen space</param>
        /// <param name="screenPixY">Position in screen space</param>
        /// <param name="tile">Tile being drawn</param>
        /// <param name="zoom">Zoom level</param>
        public void DrawTileCollisionVertexArray( Surface destinationSurface,
                                                  int screenPixX, int screenPixY,
                                                  TileSet tileSet, LevelTile tile,
                                                  float zoom, Color color )
        {
            // setup the destination rectangle on-screen
            //...allow zooming
            RectangleF destinationRect = new RectangleF( screenPixX, screenPixY,
                                                       tileSet.TileWidth * zoom, tileSet.TileHeight * zoom );
            Point center = new Point( (int)(destinationRect.Left + destinationRect.Width/2.0f), (int)(destinationRect.Top + destinationRect.Height/2.0f) );

            float DEPTH = 0.0f;      // Probably what you want for 2D

            // Number of points drawn for this solid area
            int pointCount=0;

            // Other values
            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;
            float a = color.A / 255.0f;

            // Center
            LevelTile.SolidEdges flag = LevelTile.SolidEdges.Top;
            // The centre vertex always gets zero colour and alpha, so each edge triangle fades
            // from the edge colour to nothing at the middle of the tile.
            mColours[mQuadCounter + pointCount].r = mColours[mQuadCounter + pointCount].g = mColours[mQuadCounter + pointCount].b = mColours[mQuadCounter + pointCount].a = 0;
            mVerts[mQuadCounter + pointCount].x = center.X;
            mVerts[mQuadCounter + pointCount].y = center.Y;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Top
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Left;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Top;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Right;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Top;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Center
            flag = LevelTile.SolidEdges.Right;
            mColours[mQuadCounter + pointCount].r = mColours[mQuadCounter + pointCount].g = mColours[mQuadCounter + pointCount].b = mColours[mQuadCounter + pointCount].a = 0;
            mVerts[mQuadCounter + pointCount].x = center.X;
            mVerts[mQuadCounter + pointCount].y = center.Y;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Right
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Right;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Top;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Right;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Center
            flag = LevelTile.SolidEdges.Bottom;
            mColours[mQuadCounter + pointCount].r = mColours[mQuadCounter + pointCount].g = mColours[mQuadCounter + pointCount].b = mColours[mQuadCounter + pointCount].a = 0;
            mVerts[mQuadCounter + pointCount].x = center.X;
            mVerts[mQuadCounter + pointCount].y = center.Y;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Bottom
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Right;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Left;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Center
            flag = LevelTile.SolidEdges.Left;
            mColours[mQuadCounter + pointCount].r = mColours[mQuadCounter + pointCount].g = mColours[mQuadCounter + pointCount].b = mColours[mQuadCounter + pointCount].a = 0;
            mVerts[mQuadCounter + pointCount].x = center.X;
            mVerts[mQuadCounter + pointCount].y = center.Y;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            // Left
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Left;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;
            CollisionVAColourHelper( tile, pointCount, r, g, b, a, flag );
            mVerts[mQuadCounter + pointCount].x = destinationRect.Left;
            mVerts[mQuadCounter + pointCount].y = destinationRect.Top;
            mVerts[mQuadCounter + pointCount].z = DEPTH;
            pointCount++;

           // Advances by twelve, the number of vertices written above, so the next tile's fan
           // starts after this tile's four triangles.
           mQuadCounter += pointCount;
        }
        #endregion
        #endregion

        /// <summary>
        /// Writes the colour of one vertex at offset i from mQuadCounter; the vertex takes the
        /// given colour only when the tile has the given solid edge, otherwise it is fully
        /// transparent.
        /// </summary>
        private void CollisionVAColourHelper( LevelTile tile, int i, float r, float g, float b, float a, LevelTile.SolidEdges flag )
        {
            if( ( tile.mSolid & flag ) != 0 )
            {
                mColours[mQuadCounter + i].r = r;
                mColours[mQuadCounter + i].g = g;
                mColours[mQuadCounter + i].b = b;
                mColours[mQuadCounter + i].a = a;
            }
            else
            {
                mColours[mQuadCounter + i].r = 0;
                mColours[mQuadCounter + i].g = 0;
                mColours[mQuadCounter + i].b = 0;
                mColours[mQuadCounter + i].a = 0;
            }
        }

        /// <summary>
        /// Update Callback
        /// </summary>
        /// <param name="TimeInterval">Milliseconds to fake time passing since last update</param>
        public void Update( float TimeInterval )
        {
            // Iterates the live list, so entities must be added or removed through the deferred
            // methods during this loop.
            foreach( Entity each in mEntities )
            {
                if( each.Active)
                {
                    each.Update(TimeInterval);
                }
            }
        }

        /// <summary>
        /// Update Callback
        /// </summary>
        /// <param name="TimeInterval">Milliseconds to fake time passing since last update</param>
        public void UpdateCollision( float TimeInterval )
        {
            foreach( Entity each in mEntities )
            {
                if( each.Active )
                {
                    each.UpdateCollision( this, TimeInterval );
                }
            }
        }

        public void ProcessDeferred()
        {
            // Process deferred additions
            if( mDeferredAdditions.Count > 0 )
            {
                // Additions go in before deletions, so an entity both added and removed in one
                // update is gone after this call.
                mEntities.AddRange( mDeferredAdditions );
                mDeferredAdditions.Clear();
            }
            // Process deferred deletions
            foreach( Entity each in mDeferredDeletions )
            {
                 mEntities.Remove( each );
            }
            mDeferredDeletions.Clear();
        }


        /// <summary>
        /// Draws this GridLayer.
        /// </summary>
        /// <param name="screenRect">Clipping rectangle</param>
        /// <param name="worldOriginInScreenSpace">Screen position where the world origin (0,0) will be drawn</param>
        /// <param name="zoom">Zoom factor</param>
        /// <param name="color">Color to modulate the layer with</param>
        /// <param name="DrawSolids">draw the editable solid tiles?</param>
        public void Draw( Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color, bool DrawSolids )
        {
            Draw( null, screenRect, worldOriginInScreenSpace, zoom, color, DrawSolids);
        }

        /// <summary>
        /// Draws this GridLayer.
        /// </summary>
        /// <param name="screenRect">Clipping rectangle</param>
        /// <param name="worldOriginInScreenSpace">Screen position where the world origin (0,0) will be drawn</param>
        /// <param name="zoom">Zoom factor</param>
        /// <param name="color">Color to modulate the layer with</param>
        /// <param name="DrawSolids">draw the editable solid tiles?</param>
        public void Draw( Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color, bool DrawSolids )
        {
            // Success of vertex arrays orthoganalizes all other techniques
            // because aa vertexArray implies a subset of successful abilities
            StartMask( screenRect );

            if ( mTileSet == null || !mTileSet.Initialised )
            {
                CloseMask();
                return;
            }

            mTileSet.Sprite.Check();

            // If we don't have a display list and we should, we want to generate one
            if( !mDisplayList.Generated && !mDisplayList.SupportVertexArrays )
            {
                DrawInit( destinationSurface, color );
            }

            // The vertex array path rebuilds from the current tiles every frame, so it needs no
            // cache.
            if( mDisplayList.SupportVertexArrays )
            {
                // Draw tiles (updates to current room are made in this call as well)
                DrawVertexArray( destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color );

            }
            else if( mDisplayList.SupportDisplayLists )
            {
                // Call the display list
                DrawDisplayList( screenRect, worldOriginInScreenSpace, zoom );
            }
            else
            {
                // Tratitional method
                Gl.glPushMatrix();
                Gl.glTranslatef( worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0 );      // Draw at this pos
                Gl.glScalef( zoom, zoom, 1 );
                // Start drawing
                DrawImmediate( destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color, true, mTileSet.Sprite.textureId, false );
                Gl.glPopMatrix();
            }

            // Draw solids for the editor
            if( DrawSolids )
            {
                if( mDisplayList.SupportVertexArrays )
                {

                    DrawSolidsVertexArray( destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color );

                }
                else if( mDisplayList.SupportDisplayLists )
                {
                    // Call the display list
                    DrawSolidsDisplayList( screenRect, worldOriginInScreenSpace, zoom );
                }
                else
                {
                    // Tratitional method
                    Gl.glPushMatrix();
                    Gl.glTranslatef( worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0 );      // Draw at this pos
                    Gl.glScalef( zoom, zoom, 1 );
                    // Start drawing
                    DrawImmediate( destinationSurface, screenRect, worldOriginInScreenSpace, zoom, Color.FromArgb( 192, 255, 0, 0 ), true, 0, true );
                    Gl.glPopMatrix();
                }
            }

            DrawEntities( screenRect, worldOriginInScreenSpace, zoom, color );

            CloseMask();
        }

        private void DrawVBO( float zoom )
        {

        }

        private void DrawDisplayList( Rectangle screenRect, Point worldOriginInScreenSpace, float zoom )
        {
                    // Tratitional method
                Gl.glPushMatrix();
                Gl.glTranslatef( worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0 );      // Draw at this pos
                Gl.glScalef( zoom, zoom, 1 );
                Gl.glCallList( mDisplayList.ListID );
                Gl.glPopMatrix();
        }

        private void DrawSolidsDisplayList( Rectangle screenRect, Point worldOriginInScreenSpace, float zoom )
        {
                    // Tratitional method
                Gl.glPushMatrix();
                Gl.glTranslatef( worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0 );      // Draw at this pos
                Gl.glScalef( zoom, zoom, 1 );
                Gl.glCallList( mDisplayList.SolidsListID );
                Gl.glPopMatrix();
        }

        private void DrawVertexArray( Surface destinationSurface,
                                     Rectangle screenRect, Point worldOriginInScreenSpace,
                                     float zoom, Color color )
        {
            // The counter restarts each frame; DrawTileVertexArray writes from this index and
            // moves it by four.
            mQuadCounter = 0;
            int screenX, screenY;
            // Tile size on the screen
            int sizeX = (int)( this.TileSet.TileWidth * zoom );
            int sizeY = (int)( this.TileSet.TileHeight * zoom );
            // Iterate in screen space from top left to bottom right
            mTileSet.Sprite.Check();

            for( int y = 0; y < Height; y++ )
            {
                // Get draw y
                screenY = y * sizeY + worldOriginInScreenSpace.Y;
                // Get next row if we're not visible
                if( screenY + sizeY < screenRect.Top )
                    continue;
                // Break out if completely off the screen
                if( screenY > screenRect.Bottom )
                    break;
                // Draw tiles from left to right
                for( int x = 0; x < Width; x++ )
                {
                    // Get draw x
                    screenX = worldOriginInScreenSpace.X + x * sizeX;
                    // Get next column if we're not visible
                    if( screenX + sizeX < screenRect.Left )
                        continue;
                    // Break out if we're completely off screen
                    if( screenX > screenRect.Right )
                        break;
                    // Draw tier
                    DrawTileVertexArray( destinationSurface, screenX, screenY,
                                GetTile( x, y ), this.TileSet, zoom, color );
                }
            }

            // Drawing
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, mTileSet.Sprite.TextureId );

            Gl.glEnableClientState( Gl.GL_VERTEX_ARRAY );
            Gl.glEnableClientState( Gl.GL_TEXTURE_COORD_ARRAY );
            Gl.glEnableClientState( Gl.GL_COLOR_ARRAY );

            Gl.glVertexPointer( 3, Gl.GL_FLOAT, 0, mVerts ); // 0 is tight packing.
            Gl.glTexCoordPointer( 2, Gl.GL_FLOAT, 0, mTexCoords ); // third arg is stride.
            Gl.glColorPointer( 4, Gl.GL_FLOAT, 0, mColours );

            // The count passed here is the number of vertices written, four per visible tile, so a
            // 3 by 2 block of visible tiles draws 24 vertices as 6 quads.
            Gl.glDrawArrays( Gl.GL_QUADS, 0, mQuadCounter );

            mQuadCounter = 0;

            Gl.glDisableClientState( Gl.GL_VERTEX_ARRAY );
            Gl.glDisableClientState( Gl.GL_TEXTURE_COORD_ARRAY );
            Gl.glDisableClientState( Gl.GL_COLOR_ARRAY );
        }

        private void DrawSolidsVertexArray( Surface destinationSurface,
                                           Rectangle screenRect, Point worldOriginInScreenSpace,
                                           float zoom, Color color )
        {
            mQuadCounter = 0;
            int screenX, screenY;
            // Tile size on the screen
            int sizeX = (int)( this.TileSet.TileWidth * zoom );
            int sizeY = (int)( this.TileSet.TileHeight * zoom );
            // Iterate in screen space from top left to bottom right
            mTileSet.Sprite.Check();

            for( int y = 0; y < Height; y++ )
            {
                // Get draw y
                screenY = y * sizeY + worldOriginInScreenSpace.Y;
                // Get next row if we're not visible
                if( screenY + sizeY < screenRect.Top )
                    continue;
                // Break out if completely off the screen
                if( screenY > screenRect.Bottom )
                    break;
                // Draw tiles from left to right
                for( int x = 0; x < Width; x++ )
                {
                    // Get draw x
                    screenX = worldOriginInScreenSpace.X + x * sizeX;
                    // Get next column if we're not visible
                    if( screenX + sizeX < screenRect.Left )
                        continue;
                    // Break out if we're completely off screen
                    if( screenX > screenRect.Right )
                        break;
                    // Draw tier
                    if( ( GetTile( x, y ).mSolid & LevelTile.SolidEdges.All ) != 0 )
                    {
                        DrawTileCollisionVertexArray( destinationSurface, screenX, screenY,
                                this.TileSet, GetTile( x, y ), zoom,
                                Color.FromArgb( 192, 255, 9, 9 ) );
                    }
                }
            }

            // Drawing
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );

            Gl.glEnableClientState( Gl.GL_VERTEX_ARRAY );
            Gl.glEnableClientState( Gl.GL_COLOR_ARRAY );
            Gl.glDisableClientState( Gl.GL_TEXTURE_COORD_ARRAY );

            Gl.glVertexPointer( 3, Gl.GL_FLOAT, 0, mVerts ); // 0 is tight packing.
            Gl.glColorPointer( 4, Gl.GL_FLOAT, 0, mColours );

            // mQuadCounter here counts triangle vertices, twelve per tile that has any solid edge,
            // so each such tile yields four triangles.
            Gl.glDrawArrays( Gl.GL_TRIANGLES, 0, mQuadCounter );

            mQuadCounter = 0;

            Gl.glDisableClientState( Gl.GL_VERTEX_ARRAY );
            Gl.glDisableClientState( Gl.GL_COLOR_ARRAY );
        }

        private void DrawInit( Surface destinationSurface, Color color )
        {
            // We're our own successful systems at the moment
            mDisplayList.Generated = true;

             if( mDisplayList.SupportVertexBufferObjects )
             {
                // The names of the last rebuild are freed first; names of 0 are ignored.
                Gl.glDeleteBuffersARB( 2, mDisplayList.VBOIDs );
                Gl.glGenBuffersARB( 2, mDisplayList.VBOIDs );
             }

            // Display Lists, which Draw calls whether or not buffer objects are offered
            if( mDisplayList.SupportDisplayLists )
            {
                // Create display list
                if( mDisplayList.ListID != -1 )
                    Gl.glDeleteLists( mDisplayList.ListID, 1 );
                mDisplayList.ListID = Gl.glGenLists( 1 );
                // Compile layer drawing
                mTileSet.Sprite.Check();
                Gl.glNewList( mDisplayList.ListID, Gl.GL_COMPILE );
                // The list is compiled with unit zoom and no clipping, so one list serves every
                // view; position and zoom come from the matrix when it is called.
                DrawImmediate( null, new Rectangle(), new Point(), 1, color, false, mTileSet.Sprite.textureId, false );
                Gl.glEndList();

                // Create display list
                if( mDisplayList.SolidsListID != -1 )
                    Gl.glDeleteLists( mDisplayList.SolidsListID, 1 );
                mDisplayList.SolidsListID = Gl.glGenLists( 1 );
                // Compile layer drawing
                Gl.glNewList( mDisplayList.SolidsListID, Gl.GL_COMPILE );
                Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );
                Gl.glBegin( Gl.GL_TRIANGLES );
                // This colour is set before the overlay tiles are drawn, but each overlay tile
                // sets its own vertex colours.
                Gl.glColor4f( 1, 0, 0, 0.75f );
                int screenX, screenY;
                for( int y = 0; y < Height; y++ )
                {
                    // Get draw y
                    screenY = y * this.TileSet.TileHeight;
                    for( int x = 0; x < Width; x++ )
                    {
                        // Get draw x
                        screenX = x * this.TileSet.TileWidth;
                        // Draw tier
                        if( ( GetTile( x, y ).mSolid & LevelTile.SolidEdges.All ) != 0 )
                        {
                            DrawImmediateCollisionTile( destinationSurface, screenX, screenY,
                                    GetTile( x, y ), this.TileSet, 1.0f,
                                    Color.FromArgb( 192, 255, 9, 9 ) );
                        }
                    }
                }
                Gl.glEnd();
                Gl.glEndList();
            }
        }

        private void DrawImmediate( Surface destinationSurface,
                                   Rectangle screenRect, Point worldOriginInScreenSpace,
                                   float zoom, Color color, bool clip, int texture, bool solidsOnly )
        {
            int screenX, screenY;
            // Tile size on the screen
            int sizeX = (int)( this.TileSet.TileWidth * zoom );
            int sizeY = (int)( this.TileSet.TileHeight * zoom );

            // Drawing
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, texture );
            Gl.glBegin( Gl.GL_QUADS );
            Gl.glColor4f( color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f );
            // Iterate in screen space from top left to bottom right
            for( int y = 0; y < Height; y++ )
            {
                if( clip )
                {
                    // Get draw y
                    screenY = y * sizeY + worldOriginInScreenSpace.Y;
                    // Get next row if we're not visible
                    if( screenY + sizeY < screenRect.Top )
                        continue;
                    // Break out if completely off the screen
                    if( screenY > screenRect.Bottom )
                        break;
                }
                // Tiles are placed in layer space; the matrix applies position and zoom
                screenY = y * this.TileSet.TileHeight;
                // Draw tiles from left to right
                for( int x = 0; x < Width; x++ )
                {
                    if( clip )
                    {
                        // Get draw x
                        screenX = worldOriginInScreenSpace.X + x * sizeX;
                        // Get next column if we're not visible
                        if( screenX + sizeX < screenRect.Left )
                            continue;
                        // Break out if we're completely off screen
                        if( screenX > screenRect.Right )
                            break;
                    }
                    screenX = x * this.TileSet.TileWidth;
                    // Draw tier
                    // Quad render loop
                    if( !solidsOnly || ( GetTile( x, y ).mSolid & LevelTile.SolidEdges.All ) != 0 )
                    {
                        DrawTile( destinationSurface, screenX, screenY,
                                    GetTile( x, y ), this.TileSet, 1.0f, color );
                    }
                }
            }

            Gl.glEnd();
        }

        private void StartMask( Rectangle screenRect )
        {
            // and write our depth mask
            Gl.glColorMask(false, false, false, false);
            // Prepare depth testing
            Gl.glEnable( Gl.GL_DEPTH_TEST );
            Gl.glDepthFunc( Gl.GL_ALWAYS );
            // Draw masks
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );
            Gl.glDepthMask(true);
            Gl.glBegin( Gl.GL_QUADS );
            Gl.glColor4f( 1.0f, 1.0f, 1.0f, 1.0f );//1111 = 0xFF mask. So anything we draw will be a depth obstruction
            // The whole screen is filled at depth -100 and the clip rectangle at depth 100,
            // leaving a window through which only the clip area passes the later test.
            Gl.glVertex3f( 0, 0, -100 );
            Gl.glVertex3f( SdlDotNet.Graphics.Video.Screen.Width, 0, -100 );
            Gl.glVertex3f( SdlDotNet.Graphics.Video.Screen.Width, SdlDotNet.Graphics.Video.Screen.Height, -100 );
            Gl.glVertex3f( 0, SdlDotNet.Graphics.Video.Screen.Height, -100 );
            Gl.glColor4f( 0.0f, 0.0f, 0.0f, 1.0f );//0000 = 0x00 mask: Don't test the alpha bits when drawing. Just make a hole
            Gl.glVertex3f( screenRect.Left, screenRect.Top, 100 );
            Gl.glVertex3f( screenRect.Right, screenRect.Top, 100 );
            Gl.glVertex3f( screenRect.Right, screenRect.Bottom, 100 );
            Gl.glVertex3f( screenRect.Left, screenRect.Bottom, 100 );
            Gl.glEnd();
            Gl.glColor4f( 1.0f, 1.0f, 1.0f, 1.0f );
            // Turn color writing back on
            Gl.glColorMask(true, true, true, true);
            // And turn depth writing off
            Gl.glDepthMask(false);
            // From this point forward we will ALWAYS clip anything drawn to this canvas
            Gl.glEnable( Gl.GL_DEPTH_TEST );
            // From here drawing at depth 0 passes GL_LESS only where the clip rectangle set the
            // depth, so nothing outside it shows.
            Gl.glDepthFunc( Gl.GL_LESS );
        }

        private static void CloseMask()
        {
            // Disable depth testing
            Gl.glDisable( Gl.GL_DEPTH_TEST );
        }

        // Draw all entities in this level in the current position
        private void DrawEntities( Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color )
        {
            Entity each;
            Point screenPos;
            for( int i = 0; i < mEntities.Count; i++ )
            {
                each = mEntities[i];
                if( each!= null )
                {
                    // OnScreen is reset for every entity, inactive ones included, and set again
                    // only when its zoomed box meets the view.
                    each.OnScreen = false;
                    if( each.Active == false )
                        continue;

                    // Get screen space
                    screenPos = new Point( (int)each.Position.X, (int)each.Position.Y );
                    // Now get screen postiion
                    screenPos.X = (int)( screenPos.X * zoom );
                    screenPos.Y = (int)( screenPos.Y * zoom );
                    screenPos.X += worldOriginInScreenSpace.X;
                    screenPos.Y += worldOriginInScreenSpace.Y;
                    // Get adjusted rectangle
                    Rectangle box = each.Box();
                    box.X = (int)( box.X * zoom );
                    box.Y = (int)( box.Y * zoom );
                    box.X += worldOriginInScreenSpace.X;
                    box.Y += worldOriginInScreenSpace.Y;
                    box.Width = (int)( box.Width * zoom );
                    box.Height = (int)( box.Height * zoom );
                    // render if it is on the screen
                    if( box.IntersectsWith( screenRect ) )
                    {
                        each.OnScreen = true;
                        each.PreDraw( screenPos.X, screenPos.Y, zoom, color );
                    }
                }
            }

            // We need to make a second pass in now overlay extra stuff over tile masking.
            for( int i = 0; i < mEntities.Count; i++ )
            {
                each = mEntities[i];
                if( each != null )
                {
                    if( each.Active && each.OnScreen )
                    {
                        // Get screen space
                        screenPos = new Point( (int)each.Position.X, (int)each.Position.Y );
                        // Now get screen postiion
                        screenPos.X = (int)( screenPos.X * zoom );
                        screenPos.Y = (int)( screenPos.Y * zoom );
                        screenPos.X += worldOriginInScreenSpace.X;
                        screenPos.Y += worldOriginInScreenSpace.Y;

                        each.Draw( screenPos.X, screenPos.Y, zoom, color );
                    }
                }
            }
        }
        #endregion

        public GridLayer Duplicate()
        {
            // This is a shallow copy: the clone shares the tile grid, entity lists, trigger list,
            // tileset and vertex arrays with this layer.
            return (GridLayer)MemberwiseClone();
        }
    }
}
