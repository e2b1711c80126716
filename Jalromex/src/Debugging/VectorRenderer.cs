/*
 * Batches 2D debug lines into fixed static arrays of positions and RGBA float colours, and draws
 * them through OpenGL vertex arrays; the Now methods draw immediately instead. DrawLine and
 * DrawRect only queue vertices. Nothing reaches the screen until Render is called, which draws the
 * whole batch as GL_LINES and empties it. DrawLine flushes a full buffer itself, so queued lines
 * can appear before the caller's own Render call. All state is static and shared by every caller.
 */
using System.Drawing;
using Tao.OpenGl;

namespace Jalromex.Debugging
{
    public class VectorRenderer
    {
        /// <summary>
        /// Capacity in vertices, so 256 lines per batch. It must stay even because vertices are
        /// always added in pairs.
        /// </summary>
        private static readonly int mMaxVerts = 512;
        private static PointF[] mVerts = new PointF[mMaxVerts];
        /// <summary>
        /// Four consecutive floats per vertex, matching the 4-component GL_FLOAT layout that Render
        /// passes to glColorPointer.
        /// </summary>
        private struct colour { public float r, g, b, a; };
        private static colour[] mColours = new colour[mMaxVerts];
        /// <summary>
        /// Count of queued vertices. It stays even because only DrawLine adds to it, two at a time.
        /// </summary>
        private static int mNumVerts = 0;

        public static void DrawLine(float x1, float y1, float x2, float y2, Color color)
        {
            DrawLine(new PointF(x1, y1), new PointF(x2, y2), color);
        }

        public static void DrawLine(PointF start, PointF end, Color color)
        {
            // The count grows by two from zero and the capacity is even, so the count lands
            // exactly on the capacity. This equality test therefore flushes before either new slot
            // is written.
            if (mNumVerts == mMaxVerts)
                Render();

            mVerts[mNumVerts] = start;
            // Byte channels 0..255 are scaled to the 0..1 floats OpenGL expects; for example, 128
            // becomes about 0.502.
            mColours[mNumVerts].r = color.R / 255.0f;
            mColours[mNumVerts].g = color.G / 255.0f;
            mColours[mNumVerts].b = color.B / 255.0f;
            mColours[mNumVerts].a = color.A / 255.0f;
            mNumVerts++;

            mVerts[mNumVerts] = end;
            mColours[mNumVerts].r = color.R / 255.0f;
            mColours[mNumVerts].g = color.G / 255.0f;
            mColours[mNumVerts].b = color.B / 255.0f;
            mColours[mNumVerts].a = color.A / 255.0f;
            mNumVerts++;
        }

        /// <summary>
        /// Queues the outline as four chained lines (top, right, bottom, left edge), eight vertices
        /// in all.
        /// </summary>
        public static void DrawRect(Rectangle rect, Color color)
        {
            PointF Start = new PointF();
            PointF End = new PointF();

            Start.X = rect.Left;
            Start.Y = rect.Top;
            End.X = rect.Right;
            End.Y = rect.Top;
            DrawLine(Start, End, color);
            Start = End;
            End.X = rect.Right;
            End.Y = rect.Bottom;
            DrawLine(Start, End, color);
            Start = End;
            End.X = rect.Left;
            End.Y = rect.Bottom;
            DrawLine(Start, End, color);
            Start = End;
            End.X = rect.Left;
            End.Y = rect.Top;
            DrawLine(Start, End, color);
        }

        /// <summary>
        /// Draws the same outline at once in one glBegin/glEnd block, with one colour set before
        /// the eight vertices. It leaves the queue untouched.
        /// </summary>
        public static void DrawRectNow(Rectangle rect, Color color)
        {
            // Unbinding the 2D texture stops the untextured lines from being sampled with whatever
            // texture was left bound.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            PointF Start = new PointF();
            PointF End = new PointF();

            Start.X = rect.Left;
            Start.Y = rect.Top;
            End.X = rect.Right;
            End.Y = rect.Top;
            Gl.glVertex2f(Start.X, Start.Y);
            Gl.glVertex2f(End.X, End.Y);
            Start = End;
            End.X = rect.Right;
            End.Y = rect.Bottom;
            Gl.glVertex2f(Start.X, Start.Y);
            Gl.glVertex2f(End.X, End.Y);
            Start = End;
            End.X = rect.Left;
            End.Y = rect.Bottom;
            Gl.glVertex2f(Start.X, Start.Y);
            Gl.glVertex2f(End.X, End.Y);
            Start = End;
            End.X = rect.Left;
            End.Y = rect.Top;
            Gl.glVertex2f(Start.X, Start.Y);
            Gl.glVertex2f(End.X, End.Y);
            Gl.glEnd();
        }

        public static void DrawLineNow(PointF start, PointF end, Color color)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            Gl.glVertex2f(start.X, start.Y);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            Gl.glVertex2f(end.X, end.Y);
            Gl.glEnd();
        }

        public static void Render()
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            // A stride of 0 means the arrays are tightly packed: two floats per point and four per
            // colour.
            Gl.glVertexPointer(2, Gl.GL_FLOAT, 0, mVerts);
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);
            Gl.glDrawArrays(Gl.GL_LINES, 0, mNumVerts);
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            // Resetting the count empties the batch, so each queued line is drawn only once.
            mNumVerts = 0;
        }
    }
}
