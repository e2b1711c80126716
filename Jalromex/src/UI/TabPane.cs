/*
 * A container widget drawn as a window with a title tab sticking out above its top edge. Its
 * Selected state, set from outside, decides whether the window's inside is drawn and whether held
 * presses over the pane are consumed; the tab is drawn in both states. Drawing runs base widget,
 * window inside, tab, then child widgets, so children sit over the window. Border and font sizes
 * come from the UI manager's window image and font.
 */
using System;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using Jalromex.Input;
using Jalromex.Debugging;

namespace Jalromex.UI
{
    public class TabPane : WidgetContainer
    {
        /// <summary>
        /// Supplies the title and tab width.
        /// </summary>
        private TabPaneInitData mData;

        private bool mSelected = false;
        public string Title { get { return mData.Title; } }
        public bool Selected { get { return mSelected; } set { mSelected = value; } }

        /// <summary>
        /// Offset of the tab from the pane's left edge; only changed through TabX.
        /// </summary>
        private int mTabX = 0;
        public int TabX { get { return mTabX; } set { mTabX = value; } }
        public int TabWidth { get { return mData.TabWidth; } }
        /// <summary>
        /// Inner area in world coordinates, inset by border+1 on every side.
        /// </summary>
        public Rectangle ViewPane { get {
            return new Rectangle(WorldPosition.X + Manager.BaseWindowImage.Border + 1,
                WorldPosition.Y + Manager.BaseWindowImage.Border + 1,
                Width - (Manager.BaseWindowImage.Border + 1) * 2,
                Height - (Manager.BaseWindowImage.Border + 1) * 2);
        } }
        public Rectangle TabRectLocal
        {
            get
            {
                // The tab rises LineHeight above the pane and is LineHeight plus two borders tall,
                // so it overlaps the pane's top by two borders, e.g. LineHeight 16 and border 4
                // give y -16 and height 24, ending at y 8.
                Rectangle retval = new Rectangle(
                    mTabX,
                    -Manager.Font.LineHeight,
                    TabWidth,
                    Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);

                return retval;
            }
        }
        public Rectangle TabRectWorld
        {
            get
            {
                // Same rectangle placed by LocalRect, the pane's rectangle in its parent; DrawTab
                // adds the parent's drawing origin.
                Rectangle retval = new Rectangle(
                    LocalRect.X + mTabX,
                    LocalRect.Y - Manager.Font.LineHeight,
                    TabWidth,
                    Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);

                return retval;
            }
        }

        public TabPane(UI manager, Rectangle rect, TabPaneInitData initData)
            : base(manager, rect, initData)
        {
            mData = initData;
        }

        private void DrawTab(Point location, Color color, bool selected)
        {
            if (Manager.BaseWindowImage != null)
            {
                Rectangle Box = TabRectWorld;
                Box.X += location.X;
                Box.Y += location.Y;
                // An unselected tab is one border shorter, so it reaches less far into the pane
                // than the selected one.
                if (!selected) Box.Height -= Manager.BaseWindowImage.Border;
                Manager.BaseWindowImage.DrawTabInside(Box, color);
            }

            string title = Title;

            // The title is shortened to fit the tab width before printing.
            title = Manager.ShrinkTitle(title, mData.TabWidth);

            // With no window image there is no border to step past.
            Manager.Font.PrintString(
                    title,
                    LocalPosition.X + mTabX + location.X + (Manager.BaseWindowImage != null ? Manager.BaseWindowImage.Border : 0),
                    LocalPosition.Y + location.Y - Manager.Font.LineHeight,
                    Color.White,
                    true
                );
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            // Only the selected pane fills its window area; unselected panes draw just their tab
            // and children.
            if (Selected)
            {
                Rectangle myLocation = LocalRect;
                myLocation.X += location.X;
                myLocation.Y += location.Y;

                if (Manager.BaseWindowImage != null)
                {
                    Manager.BaseWindowImage.DrawInside(myLocation, color);
                }
            }

            // The tab is drawn after the window inside, so it sits over the pane's top border.
            DrawTab(location, color, Selected);

            DrawChildren(location, color);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool handled = base.HandleInput(keys, mouse);

            if (!handled)
            {
                Rectangle view = ViewPane;

                // Tab hit area in world coordinates, 3 pixels taller than drawn.
                Rectangle tab = TabRectLocal;
                tab.X += WorldPosition.X;
                tab.Y += WorldPosition.Y;
                tab.Height += 3;

                if (mouse.LButtonJustPressed)
                {
                    // A left press on the tab is consumed, but selection isn't changed here.
                    if (tab.Contains(mouse.Position))
                    {
                        return true;
                    }
                }
                // A held left button over a selected pane is consumed, so the parent stops
                // offering it to later siblings.
                if (Selected && mouse.LButtonHeld && Contains(mouse.Position))
                {
                    handled = true;
                }
            }

            return handled;
        }
    }
}
