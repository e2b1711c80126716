/*
 * Turns the base widget's text lines into a selectable list, one entry per line height.
 * HandleInput hit-tests the mouse against each visible entry in world coordinates. It sets the
 * hover row, and on a fresh left click the selected row. Draw repeats the same layout in draw
 * coordinates to paint a highlight behind those rows, then lets the base widget print the text.
 * Result returns the selected string.
 */
using System;
using System.Linq;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class TextListWidget : TextWidget
    {
        private int mHighlight;
        /// <summary>
        /// -1 means no selection. A click outside every entry keeps the current selection.
        /// </summary>
        private int mSelected = -1;

        public TextListWidget(
            UI ui, Rectangle localRect, TextWidgetInitData initData)
            : base(ui, localRect, initData)
        {

        }

        public void Deselect()
        {
            mSelected = -1;
        }

        public string Result
        {
            get
            {
                // if no selection, return null string
                if (mSelected == -1)
                    return null;

                return mText[mSelected];
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // Hover is recomputed on every call, so it clears as soon as the mouse leaves the
            // entries.
            mHighlight = -1;

            int y = 0;
            int x = WorldPosition.X + mOffset.X;
            int ry;
            Rectangle trect = new Rectangle();
            trect.X = x;
            trect.Height = Manager.Font.LineHeight;

            for (int i = 0; i < mText.Count; i++)
            {
                if (mText[i] != null)
                {
                    ry = y + mOffset.Y;
                    // Only rows that lie wholly inside the widget's height are hit-tested,
                    // matching the rows Draw can highlight.
                    if (ry >= 0 && ry <= LocalRect.Height - Manager.Font.LineHeight)
                    {
                        trect.Y = ry + WorldPosition.Y;
                        // The hit area is only as wide as the rendered string, so a click past the
                        // end of a short entry selects nothing.
                        trect.Width = Manager.Font.GetStringWidth(mText[i]);
                        if (trect.Contains(mouse.Position))
                        {
                            mHighlight = i;

                            if (mouse.LButtonJustPressed)
                            {
                                mSelected = i;
                            }
                        }
                    }
                }
                // Null entries still take up a line, which keeps row positions aligned with
                // indices in mText.
                y += Manager.Font.LineHeight;
            }

            return base.HandleInput(keys, mouse);
        }

        public override void Draw(System.Drawing.Point location, System.Drawing.Color color)
        {
            int y = 0;
            int x = LocalPosition.X + location.X + mOffset.X;
            int ry;
            Rectangle trect = new Rectangle();
            trect.X = x;
            trect.Height = Manager.Font.LineHeight;
            Color highlightTextColor;

            for (int i = 0; i < mText.Count; i++)
            {
                if (mText[i] != null)
                {
                    ry = y + mOffset.Y;
                    if (ry >= 0 && ry <= LocalRect.Height - Manager.Font.LineHeight)
                    {
                        if (i == mHighlight || i == mSelected)
                        {
                            // A hovered row gets the colour at half alpha. The selected row
                            // overrides this with full alpha.
                            highlightTextColor = System.Drawing.Color.FromArgb(128, color);
                            if (i == mSelected)
                                highlightTextColor = System.Drawing.Color.FromArgb(255, color);

                            trect.Y = ry + LocalPosition.Y + location.Y;
                            trect.Width = Manager.Font.GetStringWidth(mText[i]);
                            Manager.BaseButtonImage.Draw(trect, highlightTextColor);
                        }
                    }
                }
                y += Manager.Font.LineHeight;
            }

            // The base draw runs last so the text prints over the highlight.
            base.Draw(location, color);
        }
    }
}
