using System;
using System.Drawing;
using Jalromex.Input;
using System.Collections.Generic;

namespace Jalromex.UI
{
    /// <summary>
    /// A base Window that allows multiple TabPanes to exist, stacked on top of each other.
    /// TabPanes are drawn in the size and location of the TabWindow.
    /// </summary>
    public class TabWindow : Window
    {
        /// <summary>
        /// Create one of these, at a position and size, with all of the optional initializer data
        /// </summary>
        /// <param name="manager">UI Manager this belongs to</param>
        /// <param name="rect">Position and size of this window</param>
        /// <param name="initData">Initializer data for the window</param>
        public TabWindow(UI manager, Rectangle rect, WindowInitData initData)
            : base(manager, rect, initData)
        {
        }

        /// <summary>
        /// The zero-based index of the selected tab. If set to less than zero, tab zero is selected. If set past the highest tab, the highest tab is selected.
        /// </summary>
        public int CurrentTabIndex
        {
            get
            {
                return mSelectedTab;
            }
            set
            {
                // The value is clamped into [0, Count - 1]. With no panes, a value of zero or more
                // stores -1.
                if (value < 0)
                {
                    mSelectedTab = 0;
                }
                else if (value >= mTabPanes.Count)
                {
                    mSelectedTab = mTabPanes.Count - 1;
                }
                else
                {
                    mSelectedTab = value;
                }
            }
        }

        /// <summary>
        /// The TabPane associated with the currently selected tab index.
        /// </summary>
        public TabPane CurrentTab
        {
            get
            {
                // There is no bounds check here. The index must refer to an existing pane,
                // otherwise List indexing throws.
                return mTabPanes[mSelectedTab];
            }
        }

        /// <summary>
        /// Remove all of the TabPanes.
        /// </summary>
        public void Clear()
        {
            // The selected index is left unchanged here; Update pulls it back to Count - 1 later.
            mTabPanes.Clear();
        }

        /// <summary>
        /// Remove a TabPane.
        /// </summary>
        /// <param name="pane">The pane to remove</param>
        public void RemoveTab(TabPane pane)
        {
            // Removing a pane before the selected one does not shift the selection, so a different
            // pane becomes selected.
            mTabPanes.Remove(pane);
        }

        /// <summary>
        /// Insert a TabPane at a zero-based index
        /// </summary>
        /// <param name="pane">The pane to insert</param>
        /// <param name="at">Zero-based index to insert the pane</param>
        /// <param name="selectMe">Whether the pane should be selected after it's insertion</param>
        public void InsertTab(TabPane pane, int at, bool selectMe)
        {
            // List.Insert throws if at is greater than Count. Unless selectMe is set, the selected
            // index is not moved past the inserted pane.
            mTabPanes.Insert(at, pane);
            // Every pane starts unselected; only Update sets the Selected flags from mSelectedTab.
            pane.Selected = false;

            if (selectMe)
            {
                mSelectedTab = at;
            }
        }

        /// <summary>
        /// Add a TabPane to the end, with an option to select it
        /// </summary>
        /// <param name="pane">The TabPane to add</param>
        /// <param name="selectMe">Whether the TabPane should be selected after being added</param>
        public void AddTab(TabPane pane, bool selectMe)
        {
            pane.Selected = false;
            AddTab(pane);
            if (selectMe)
                mSelectedTab = mTabPanes.Count - 1;
        }

        /// <summary>
        /// Add a TabPane to the end
        /// </summary>
        /// <param name="pane">The TabPane to add</param>
        public void AddTab(TabPane pane)
        {
            pane.Selected = false;
            mTabPanes.Add(pane);
        }

        /// <summary>
        /// Update the child windows and other internal structures that depend on state modified by other widgets.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Update Pane positions
            int tabX = 2;
            // This also passes the window's world position down, so panes follow the window when
            // it moves.
            for (int i = 0; i < mTabPanes.Count; i++)
            {
                mTabPanes[i].UpdateWorldPos(WorldPosition);
                mTabPanes[i].TabX = tabX;
                // This is the only place a pane becomes Selected, so changes to the selection show
                // after the next Update.
                mTabPanes[i].Selected = (i == mSelectedTab);
                // Tabs overlap by one pixel to share a border, e.g. 64 px tabs start at x = 2, 65
                // and 128.
                tabX += mTabPanes[i].TabWidth - 1;
            }

            // This catches a selection left past the end by Clear or RemoveTab, and one left at -1
            // by an empty window once panes are added.
            if (mSelectedTab >= mTabPanes.Count)
            {
                mSelectedTab = mTabPanes.Count - 1;
            }
            if (mSelectedTab < 0 && mTabPanes.Count > 0)
            {
                mSelectedTab = 0;
            }
        }

        /// <summary>
        /// Draws the TabPanes, their decorations, and TabWindow child widgets.
        /// </summary>
        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            // Draw children
            DrawChildren(location, color);

            // Panes are drawn relative to this window's own origin rather than the parent's.
            location.X += LocalRect.Location.X;
            location.Y += LocalRect.Location.Y;

            // Make the current tab in focus (last drawn)
            if (mTabPanes.Count > 0)
            {
                // Unselected panes are drawn last-to-first, so earlier tabs overlap later ones.
                // The selected pane is drawn after them, on top.
                for (int i = mTabPanes.Count - 1; i >= 0; i--)
                {
                    if (i == mSelectedTab)
                        continue;
                    mTabPanes[i].Draw(location, color);
                }

                //Draw selected tab; none is selected while the index is -1
                if (mSelectedTab >= 0 && mTabPanes[mSelectedTab] != null)
                {
                    mTabPanes[mSelectedTab].Draw(location, color);
                }
            }
        }

        /// <summary>
        /// Handle input and clicks for the TabWindow. Passes input onto the TabPanes first, selecting the pane that handled it, and otherwise onto the window.
        /// </summary>
        /// <param name="keys">Keyboard input to be passed down to children</param>
        /// <param name="mouse">Mouse input to be passed down to children</param>
        /// <returns>True if the TabWindow handled the input, false otherwise</returns>
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool handled = false;

            for (int i = 0; i < mTabPanes.Count; i++)
            {
                // Panes are asked in list order, and the first one that handles the input becomes
                // the selected tab. The window's own widgets only see input that no pane took.
                if (mTabPanes[i].HandleInput(keys, mouse))
                {
                    mSelectedTab = i;
                    handled = true;
                    break;
                }
            }

            if (!handled)
            {
                handled = base.HandleInput(keys, mouse);
            }

            return handled;
        }

        #region Private
        int mSelectedTab = 0;
        List<TabPane> mTabPanes = new List<TabPane>();
        #endregion
    }

    /// <summary>
    /// All of the optional initializer data for constructing a TabPane.
    /// </summary> 
    public class TabPaneInitData : WidgetInitData
    {
        /// <summary>
        /// The text to show in the TabWindow
        /// </summary>
        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                mTitle = value;
            }
        }

        /// <summary>
        /// The width of the tab
        /// </summary>
        public int TabWidth
        {
            get
            {
                return mTabWidth;
            }
            set
            {
                mTabWidth = value;
            }
        }

        private string mTitle = null;
        /// <summary>
        /// The default tab width is 64 px.
        /// </summary>
        private int mTabWidth = 64;
    }
}
