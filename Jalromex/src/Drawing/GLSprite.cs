/*
 * Extends an SDL OpenGL surface so it can draw any sub-rectangle of its texture into any
 * destination rectangle, tinted, mirrored and turned in quarter steps. Refresh stores the size of
 * one source pixel in texture units. DrawPrepare turns a source rectangle into four
 * texture-coordinate corners in the public corners array and reorders them for flips and rotation.
 * DrawQuad then pairs those corners with the destination's top-left, top-right, bottom-right and
 * bottom-left vertices. Draw wraps the two in a bound texture and a GL_QUADS block, and the
 * simpler Draw overloads draw the whole surface at a point in white. The corner fields are shared
 * scratch state, so DrawPrepare must run just before each DrawQuad.
 */
using System.Drawing;
using Tao.OpenGl;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using SdlDotNet.OpenGl;

namespace Jalromex.Drawing
{
    public class GLSprite : SurfaceGl
    {
        /// <summary>
        /// Reciprocal of the texture width, so multiplying a pixel coordinate by it gives a 0–1
        /// texture coordinate.
        /// </summary>
        private float mPixelWidth;
        private float mPixelHeight;

        // These private members are used over and over
        // again for calculations, so let's create them
        // once to save garbage collection
        public float left;
        public float top;
        public float right;
        public float bottom;
        public PointF[] corners = new PointF[4];
        public PointF scratch = new PointF();

        public GLSprite( Surface surface ) : base( surface )
        {
        }

        public override void Refresh( Surface surface, bool flipSurface )
        {
            base.Refresh(surface, flipSurface);

            // Example: for a 256-wide texture this is 1/256, so source pixel 64 maps to texture
            // coordinate 0.25.
            mPixelWidth  = 1.0f / textureWidth;
            mPixelHeight = 1.0f / textureHeight;
        }

        public void Draw( Rectangle SourceRect, Rectangle DestRect, Color color, bool flipX, bool flipY, int rotate90 )
        {
            Check();
            DrawPrepare( SourceRect, flipX, flipY, rotate90 );

            Gl.glBindTexture( Gl.GL_TEXTURE_2D, textureId );

            Gl.glBegin( Gl.GL_QUADS );
            // Byte channels are scaled to 0–1, e.g. R = 255 gives 1.0 and A = 128 about 0.502; set
            // before the vertices, it tints all four.
            Gl.glColor4f( (float)color.R / 255, (float)color.G / 255, (float)color.B / 255, (float)color.A / 255 );
            DrawQuad( DestRect );
            Gl.glEnd();
        }

        #region Rendering functions
        public override void Draw()
        {
            Draw( new Point( 0, 0 ) );
        }

        public override void Draw( float locationX, float locationY )
        {
            // The casts truncate toward zero, so 10.9 draws at 10.
            Draw( new Point( (int)locationX, (int)locationY ) );
        }

        public void Draw( Point location, Color color )
        {
            // The whole surface at its own size, with no flip and no rotation.
            Rectangle SourceRect = new Rectangle( 0, 0, surface.Width, surface.Height );
            Rectangle DestRect = new Rectangle( location, new Size( surface.Width, surface.Height ) );
            Draw( SourceRect, DestRect, color, false, false, 0 );
        }

        public override void Draw( Point location )
        {
            Draw( location, Color.White );
        }

        public void DrawPrepare( Rectangle SourceRect )
        {
            DrawPrepare( SourceRect, false, false, 0 );
        }

        /// <summary>
        /// Corners are filled in DrawQuad's vertex order (top-left, top-right, bottom-right,
        /// bottom-left), so a plain draw maps each source corner to the matching destination
        /// corner.
        /// </summary>
        public void DrawPrepare( Rectangle SourceRect, bool flipX, bool flipY, int rotate90 )
        {
            // Set pixels
            left   = mPixelWidth  * SourceRect.Left;
            top    = mPixelHeight * SourceRect.Top;
            right  = mPixelWidth  * SourceRect.Right;
            bottom = mPixelHeight * SourceRect.Bottom;

            // Assume 0 flip & 0 rotation
            corners[0].X = left;  corners[0].Y = top;
            corners[1].X = right; corners[1].Y = top;
            corners[2].X = right; corners[2].Y = bottom;
            corners[3].X = left;  corners[3].Y = bottom;
            
            // Swapping 0↔1 and 2↔3 exchanges left and right texture edges, mirroring horizontally;
            // doing both flips equals a half turn.
            if ( flipX )
            {
                scratch = corners[0];
                corners[0] = corners[1];
                corners[1] = scratch;

                scratch = corners[2];
                corners[2] = corners[3];
                corners[3] = scratch;
            }
            // Swapping 0↔3 and 1↔2 exchanges top and bottom texture edges, mirroring vertically.
            if ( flipY )
            {
                scratch = corners[0];
                corners[0] = corners[3];
                corners[3] = scratch;
                
                scratch = corners[2];
                corners[2] = corners[1];
                corners[1] = scratch;
            }
            // Each step moves every corner up one slot, so with rotate90 = 1 the source
            // bottom-left is drawn at the destination top-left and the image turns a quarter
            // clockwise on screen; 4 steps return to the start.
            if ( rotate90 > 0 )
            {
                for ( int j = 0; j < rotate90; j++ )
                {
                    scratch = corners[3];
                    corners[3] = corners[2];
                    corners[2] = corners[1];
                    corners[1] = corners[0];
                    corners[0] = scratch;
                }
            }
            // Negative values shift the other way, a quarter turn anticlockwise per step, so -1
            // gives the same result as 3.
            if ( rotate90 < 0 )
            {
                for ( int j = 0; j < -rotate90; j++ )
                {
                    scratch = corners[0];
                    corners[0] = corners[1];
                    corners[1] = corners[2];
                    corners[2] = corners[3];
                    corners[3] = scratch;
                }
            }
        }

        public void DrawQuad( Rectangle DestRect )
        {
            int destZ = 0;

            // Right and Bottom are X + Width and Y + Height, so the quad spans exactly the
            // destination's width and height in pixels.
            Gl.glTexCoord2f( corners[0].X, corners[0].Y ); 
            Gl.glVertex3i( DestRect.Left,  DestRect.Top,    destZ );

            Gl.glTexCoord2f( corners[1].X, corners[1].Y ); 
            Gl.glVertex3i( DestRect.Right, DestRect.Top,    destZ );

            Gl.glTexCoord2f( corners[2].X, corners[2].Y );
            Gl.glVertex3i( DestRect.Right, DestRect.Bottom, destZ );
            
            Gl.glTexCoord2f( corners[3].X, corners[3].Y ); 
            Gl.glVertex3i( DestRect.Left,  DestRect.Bottom, destZ );
        }
        #endregion
    }
}
