/*
 * Prints a list of strings top to bottom inside the widget's rectangle, scrolled by a pixel
 * offset. Draw clips output to the widget with the base masking and places each string below the
 * height the earlier ones used. It stops at the first string that would start past the last full
 * line. On a resize message it can refit itself to fill the sending window inside that window's
 * border.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class TextWidget : Widget
    {
        private TextWidgetInitData mData;

        /// <summary>
        /// Scroll offset in pixels, added to every line. A negative Y moves earlier lines above the
        /// top.
        /// </summary>
        protected Point mOffset = new Point(0, 0);
        protected List<string> mText = new List<string>();

        public TextWidget(
            UI ui, Rectangle localRect, TextWidgetInitData initData)
            : base(ui, localRect, initData)
        {
            mData = initData;
        }

        public Point Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }

        public int OffsetX
        {
            get { return mOffset.X; }
            set { mOffset.X = value; }
        }

        public int OffsetY
        {
            get { return mOffset.Y; }
            set { mOffset.Y = value; }
        }

        public void AddStrings(IEnumerable<string> collection)
        {
            foreach (string s in collection)
            {
                mText.Add(s);
            }
        }

        public void AddString(string str)
        {
            mText.Add(str);
        }

        public void Clear()
        {
            mText.Clear();
        }

        protected int GetNumNewlines(string str)
        {
            int result = 0;
            foreach (char c in str)
            {
                // Only '\n' is counted. A string with no newline returns 0 and so takes one line.
                if (c == '\n')
                    result++;
            }

            return result;
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            return base.HandleInput(keys, mouse);
        }

        public override void Draw(System.Drawing.Point location, System.Drawing.Color color)
        {
            base.Draw(location, color);
            // This StartMask is paired with the EndMask at the end of the method, so text outside
            // the widget rectangle is cut off.
            StartMask(GetRelativeRect(location));

            Point offset = new Point(0, 0);
            Point strdim;
            int usedySpace = 0;
            int x = location.X + LocalPosition.X + mOffset.X;
            int y;
            Rectangle drect = GetRelativeRect(location);
            
            for(int i = 0; i < mText.Count; i++)
            {
                if (mText[i] != null)
                {
                    y = usedySpace + mOffset.Y;
                    // Lines go top-down, so once one line starts below the last full line, every
                    // later one would too, and the loop can stop.
                    if (y > LocalRect.Height - Manager.Font.LineHeight)
                    {
                        break;
                    }
                    offset.X = mOffset.X;
                    offset.Y = y;

                    // Lines scrolled above the top are skipped, but their height, newlines and all,
                    // is still counted so later lines keep their positions.
                    if (y >= 0)
                    {
                        strdim = Manager.Font.PrintString(mText[i], drect, offset, color);
                        // The height PrintString reports is added here, and one more line height
                        // is added below for every non-null string.
                        usedySpace += strdim.Y;
                    }
                    else
                    {
                        usedySpace += GetNumNewlines(mText[i]) * Manager.Font.LineHeight;
                    }
                }

                // Null entries still add one empty line.
                usedySpace += Manager.Font.LineHeight;
            }

            EndMask();
        }

        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, Object dataObject)
        {
            if (message == MessageType.OnResize)
            {
                // Example: with a border of 4 and a 200 by 150 source, the rectangle becomes x 4,
                // y 16, 192 wide and 130 high, leaving a 12-pixel strip above.
                if (mData.FillWindow)
                {
                    int b = Manager.BaseWindowImage.Border;

                    mLocalRect.X = b;
                    mLocalRect.Y = 12 + b;
                    mLocalRect.Width = SourceWidget.Width - (2 * b);
                    mLocalRect.Height = SourceWidget.Height - (12 + (2 * b));
                }
                // A resize message is consumed whether or not the widget refitted itself.
                return true;
            }
            else
                return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
}
