/*
 * Draws rectangles cut from one texture, choosing at construction between an SDL blit, GL
 * immediate-mode quads, or quads batched into client-side arrays. In both GL modes a run of Draw
 * calls must be closed by Flush. Flush either submits the batched arrays or ends the open glBegin.
 */
using System;
using System.Linq;
using System.Drawing;
using Tao.OpenGl;
using SdlDotNet.Graphics;

namespace Jalromex.Drawing
{
    public class Blitter
    {
        protected struct ListGenerationParameters
        {
            public bool SupportOpenGL;
            public bool SupportVertexArrays;
        };

        protected ListGenerationParameters mParms;

        protected bool GL { get { return mParms.SupportOpenGL; } }

        /// <summary>
        /// Vertices written since the last Flush, four per quad; it is also the count handed to
        /// glDrawArrays.
        /// </summary>
        protected int mVertexCounter = 0;

        /// <summary>
        /// Parallel per-vertex arrays sized mMaxNumQuads * 4, so index k in each belongs to the
        /// same vertex; they stay null unless vertex arrays are in use.
        /// </summary>
        protected vertex[] mVerts = null;
        protected texcoord[] mTexCoords = null;
        protected colour[] mColours = null;


        protected SdlDotNet.Graphics.Surface mSDLSurface = null;
        protected GLSprite mGLSprite = null;

        /// <summary>
        /// True while an immediate-mode glBegin(GL_QUADS) is open, so later Draw calls add to it.
        /// </summary>
        protected bool mBegun = false;

        protected int mMaxNumQuads = 1024;

        public Blitter( string textureFilename, int maxNumQuads, bool allowVertexArrays, bool allowGL )
        {
            mMaxNumQuads = maxNumQuads;
            Initialise( textureFilename, allowVertexArrays, allowGL );
        }

        public Blitter(string textureFilename, int maxNumQuads)
        {
            mMaxNumQuads = maxNumQuads;
            Initialise(textureFilename, true, true);
        }

        public Blitter(string textureFilename)
        {
            mMaxNumQuads = 1024;
            Initialise(textureFilename, true, true);
        }

        /// <summary>
        /// The SDL surface is always loaded, since the SDL path blits from it and the GL sprite is
        /// built from it. The extension query needs a current GL context.
        /// </summary>
        private void Initialise( string textureFilename, bool allowVertexArrays, bool allowGL )
        {
            mParms.SupportOpenGL = allowGL;

            mSDLSurface = new Surface( textureFilename );
            if ( GL )
            {
                mGLSprite = new GLSprite( mSDLSurface );

                if ( allowVertexArrays )
                {
                    // Vertex arrays are used only when the caller allows them and the driver's
                    // extension string lists the vertex array extension.
                    mParms.SupportVertexArrays = Gl.glGetString( Gl.GL_EXTENSIONS ).Contains( "GL_EXT_vertex_array" );
                }
                else
                {
                    mParms.SupportVertexArrays = false;
                }

                if ( mParms.SupportVertexArrays )
                {
                    mVerts = new vertex[ mMaxNumQuads * 4 ];
                    mTexCoords = new texcoord[ mMaxNumQuads * 4 ];
                    mColours = new colour[ mMaxNumQuads * 4 ];
                }
            }
        }


        /// <summary>
        /// sourceRect picks the texture region, destRect the screen area and color the tint; the
        /// flip and rotation flags reach DrawPrepare in both GL paths.
        /// </summary>
        public void Draw( Rectangle sourceRect, Rectangle destRect, Color color, float zoom, bool flipx, bool flipy, int rotations )
        {
            if ( GL )
            {
                // check the max texture size of the card
                mGLSprite.Check();

                if ( mParms.SupportVertexArrays )
                {
                    // flush if necessary

                    if ( mVertexCounter + 4 >= mMaxNumQuads )
                    {
                        // Submits the batch and resets the counter to zero before this quad is
                        // written.
                        Flush();
                    }

                    // texture

                    mGLSprite.DrawPrepare( sourceRect, flipx, flipy, rotations );

                    // Corner k of the prepared texture region pairs with vertex k below, which
                    // runs top-left, top-right, bottom-right, bottom-left of destRect.
                    mTexCoords[ mVertexCounter + 0 ].u = mGLSprite.corners[ 0 ].X;
                    mTexCoords[ mVertexCounter + 0 ].v = mGLSprite.corners[ 0 ].Y;

                    mTexCoords[ mVertexCounter + 1 ].u = mGLSprite.corners[ 1 ].X;
                    mTexCoords[ mVertexCounter + 1 ].v = mGLSprite.corners[ 1 ].Y;

                    mTexCoords[ mVertexCounter + 2 ].u = mGLSprite.corners[ 2 ].X;
                    mTexCoords[ mVertexCounter + 2 ].v = mGLSprite.corners[ 2 ].Y;

                    mTexCoords[ mVertexCounter + 3 ].u = mGLSprite.corners[ 3 ].X;
                    mTexCoords[ mVertexCounter + 3 ].v = mGLSprite.corners[ 3 ].Y;

                    // vertex

                    float z = 0.0f;

                    mVerts[ mVertexCounter + 0 ].x = destRect.Left;
                    mVerts[ mVertexCounter + 0 ].y = destRect.Top;
                    mVerts[ mVertexCounter + 0 ].z = z;

                    mVerts[ mVertexCounter + 1 ].x = destRect.Right;
                    mVerts[ mVertexCounter + 1 ].y = destRect.Top;
                    mVerts[ mVertexCounter + 1 ].z = z;

                    mVerts[ mVertexCounter + 2 ].x = destRect.Right;
                    mVerts[ mVertexCounter + 2 ].y = destRect.Bottom;
                    mVerts[ mVertexCounter + 2 ].z = z;

                    mVerts[ mVertexCounter + 3 ].x = destRect.Left;
                    mVerts[ mVertexCounter + 3 ].y = destRect.Bottom;
                    mVerts[ mVertexCounter + 3 ].z = z;

                    // colour

                    mColours[ mVertexCounter + 0 ].r = color.R / 255.0f;
                    mColours[ mVertexCounter + 0 ].g = color.G / 255.0f;
                    mColours[ mVertexCounter + 0 ].b = color.B / 255.0f;
                    mColours[ mVertexCounter + 0 ].a = color.A / 255.0f;

                    // All four vertices share one colour scaled from 0-255 to 0-1, e.g. R 51 gives
                    // 0.2, so the quad is tinted evenly.
                    mColours[ mVertexCounter + 1 ] = mColours[ mVertexCounter + 0 ];
                    mColours[ mVertexCounter + 2 ] = mColours[ mVertexCounter + 0 ];
                    mColours[ mVertexCounter + 3 ] = mColours[ mVertexCounter + 0 ];

                    mVertexCounter += 4;
                }
                else
                {
                    // The texture is bound before glBegin because binding is not allowed inside a
                    // glBegin/glEnd block, which then stays open until Flush.
                    if ( !mBegun )
                    {
                        mBegun = true;

                        Gl.glBindTexture( Gl.GL_TEXTURE_2D, mGLSprite.TextureId );
                        Gl.glBegin( Gl.GL_QUADS );
                    }

                    Gl.glColor4f( color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f );
                    mGLSprite.DrawPrepare( sourceRect, flipx, flipy, rotations );
                    mGLSprite.DrawQuad( destRect );
                }
            }
            else
            {
                // This blits straight to the screen, so Flush has nothing to do for it; color,
                // flips and rotations are not applied.
                SdlDotNet.Graphics.Video.Screen.Blit( mSDLSurface, destRect, sourceRect );
            }
        }


        /// <summary>
        /// With vertex arrays this binds the texture, points GL at the three arrays, draws
        /// mVertexCounter vertices as quads and resets the counter; in immediate mode it closes the
        /// open glBegin.
        /// </summary>
        public void Flush()
        {
            if (GL)
            {
                if (mParms.SupportVertexArrays)
                {
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, mGLSprite.TextureId);

                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
                    // Stride 0 means tightly packed, so the 3, 2 and 4 component counts must match
                    // the vertex, texcoord and colour struct layouts.
                    Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, mVerts);
                    Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, mTexCoords);
                    Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);
                    Gl.glDrawArrays(Gl.GL_QUADS, 0, mVertexCounter);
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);

                    mVertexCounter = 0;
                }
        
                else
                {
                    Gl.glEnd();
                    mBegun = false;
                }
            }
            else
            {
            }
        }

        protected struct vertex
        {
            public float x;
            public float y;
            public float z;
        }

        protected struct texcoord
        {
            public float u;
            public float v;
        }

        protected struct colour
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }
    }
}
