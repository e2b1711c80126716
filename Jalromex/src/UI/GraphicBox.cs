/*
 * Draws resizable framed boxes from one square texture split into nine regions: four corners, four
 * edges and a centre, all sized from the border width. Draw stretches the edge and centre regions
 * around a given inner rectangle while corners keep their size, and DrawTab does the same without
 * the bottom row. The Inside variants first shrink an outer rectangle by the border so the whole
 * frame fits it. Each draw binds the texture and runs its own glBegin and glEnd.
 */
using System.IO;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using SdlDotNet.Audio;
using Tao.OpenGl;



namespace Jalromex.UI
{
    public class GraphicBox
    {
        /// <summary>
        /// The texture width is scaled by WidthRatio to get the used pixel size, and the inner size
        /// is what remains after a border on each side.
        /// </summary>
        public GraphicBox( string textureFilename, int borderSize )
        {
            mDrawingSprite = new Drawing.GLSprite( new Surface( System.IO.Path.Combine( Program.DataPath, textureFilename ) ) );

            mBorderSize = borderSize;

            // calculate the texture size
            mTextureSize = (int)( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio );

            // calculate the inner size
            mInnerSize = mTextureSize - ( 2 * mBorderSize );
        }

        /// <summary>
        /// Source regions in texture pixels: a 64-pixel texture with border 8 has inner size 48, so
        /// TopRight is (56, 0, 8, 8), Centre (8, 8, 48, 48) and BottomRight (56, 56, 8, 8).
        /// </summary>
        private Rectangle TopLeft { get { return new Rectangle( 0, 0, mBorderSize, mBorderSize ); } }
        private Rectangle Top { get { return new Rectangle( mBorderSize, 0, mInnerSize, mBorderSize ); } }
        private Rectangle TopRight { get { return new Rectangle( mBorderSize + mInnerSize, 0, mBorderSize, mBorderSize ); } }
        private Rectangle Left { get { return new Rectangle( 0, mBorderSize, mBorderSize, mInnerSize ); } }
        private Rectangle Centre { get { return new Rectangle( mBorderSize, mBorderSize, mInnerSize, mInnerSize ); } }
        private Rectangle Right { get { return new Rectangle( mBorderSize + mInnerSize, mBorderSize, mBorderSize, mInnerSize ); } }
        private Rectangle BottomLeft { get { return new Rectangle( 0, mBorderSize + mInnerSize, mBorderSize, mBorderSize ); } }
        private Rectangle Bottom { get { return new Rectangle( mBorderSize, mBorderSize + mInnerSize, mInnerSize, mBorderSize ); } }
        private Rectangle BottomRight { get { return new Rectangle( mBorderSize + mInnerSize, mBorderSize + mInnerSize, mBorderSize, mBorderSize ); } }

        public int Border { get { return mBorderSize; } }

        /// <summary>
        /// Rect is the outer size; e.g. (0, 0, 100, 60) with border 8 becomes (8, 8, 84, 44), so
        /// the frame Draw adds fills the original rect.
        /// </summary>
        public void DrawInside( Rectangle Rect, Color color )
        {
            Rect.X += Border;
            Rect.Y += Border;
            Rect.Width -= 2 * Border;
            Rect.Height -= 2 * Border;
            Draw( Rect, color );
        }

        /// <summary>
        /// centreRect is the inner area and the border is drawn outside it; since this calls
        /// glBindTexture and glBegin, it must not run while another glBegin block is open.
        /// </summary>
        public void Draw( Rectangle centreRect, Color color )
        {
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId );
            Gl.glColor4f( color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f );
            Gl.glBegin( Gl.GL_QUADS );

            Rectangle Rect = new Rectangle();

            int CentreLeft = centreRect.Left;
            int CentreRight = centreRect.Right;

            // Top row sits one border above the centre: centreRect (100, 50, 200, 80) with border
            // 8 puts corners at x 92 and 300, the edge at x 100 width 200, all at y 42 height 8.
            Rect.Y = centreRect.Y - mBorderSize;
            Rect.Height = mBorderSize;

            mDrawingSprite.DrawPrepare( TopLeft );
            Rect.X = CentreLeft - mBorderSize; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );
            mDrawingSprite.DrawPrepare( Top );
            Rect.X = CentreLeft; Rect.Width = centreRect.Width; mDrawingSprite.DrawQuad( Rect );
            mDrawingSprite.DrawPrepare( TopRight );
            Rect.X = CentreRight; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );

            // Middle row spans the centre's height; the centre quad is drawn at centreRect itself.
            Rect.Y = centreRect.Y;
            Rect.Height = centreRect.Height;

            mDrawingSprite.DrawPrepare( Left );
            Rect.X = CentreLeft - mBorderSize; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );
            mDrawingSprite.DrawPrepare( Centre );
            Rect.X = CentreLeft; Rect.Width = centreRect.Width; mDrawingSprite.DrawQuad( centreRect );
            mDrawingSprite.DrawPrepare( Right );
            Rect.X = CentreRight; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );

            // Bottom row starts at centreRect.Bottom, y 130 in the example above.
            Rect.Y = centreRect.Bottom;
            Rect.Height = mBorderSize;

            mDrawingSprite.DrawPrepare( BottomLeft );
            Rect.X = CentreLeft - mBorderSize; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );
            mDrawingSprite.DrawPrepare( Bottom );
            Rect.X = CentreLeft; Rect.Width = centreRect.Width; mDrawingSprite.DrawQuad( Rect );
            mDrawingSprite.DrawPrepare( BottomRight );
            Rect.X = CentreRight; Rect.Width = mBorderSize; mDrawingSprite.DrawQuad( Rect );

            Gl.glEnd();
        }

        /// <summary>
        /// Same shrink as DrawInside, but the result goes to DrawTab.
        /// </summary>
        public void DrawTabInside( Rectangle Rect, Color color )
        {
            Rect.X += Border;
            Rect.Y += Border;
            Rect.Width -= 2 * Border;
            Rect.Height -= 2 * Border;
            DrawTab( Rect, color );
        }
        /// <summary>
        /// Draws only the top and middle rows, so the box has no bottom border and its centre ends
        /// at centreRect.Bottom.
        /// </summary>
        public void DrawTab( Rectangle centreRect, Color color )
        {
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId );
            Gl.glColor4f( color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f );
            Gl.glBegin( Gl.GL_QUADS );

            // do the top row
            mDrawingSprite.DrawPrepare( TopLeft );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y - mBorderSize, mBorderSize, mBorderSize ) );

            mDrawingSprite.DrawPrepare( Top );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left, centreRect.Y - mBorderSize, centreRect.Width, mBorderSize ) );

            mDrawingSprite.DrawPrepare( TopRight );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y - mBorderSize, mBorderSize, mBorderSize ) );

            // now do the middle row

            mDrawingSprite.DrawPrepare( Left );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y, mBorderSize, centreRect.Height ) );

            mDrawingSprite.DrawPrepare( Centre );
            mDrawingSprite.DrawQuad( centreRect );

            mDrawingSprite.DrawPrepare( Right );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y, mBorderSize, centreRect.Height ) );

            Gl.glEnd();
        }

        Drawing.GLSprite mDrawingSprite = null;
        int mBorderSize = 0;
        int mInnerSize = 0;
        int mTextureSize = 0; // pixel size of square texture
    }
}
