/*
 * A widget that owns an ordered list of child widgets and passes updates, input, position changes
 * and hit tests down to them. List order is both drawing order, with later children over earlier
 * ones, and the order children are offered input. Children are drawn through DrawChildren, which a
 * subclass such as TabPane calls after its own drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using Jalromex.Input;
using Jalromex.Debugging;

namespace Jalromex.UI
{
    public class WidgetContainer : Widget
    {
        protected List<Widget> mWidgets = new List<Widget>();

        public WidgetContainer(UI manager, Rectangle rect, WidgetInitData initData)
            : base(manager, rect, initData)
        {
        }

		/// <summary>
		/// depth is the list index; values below 0 become 0 and values past the end append, e.g.
		/// with 3 children depth 5 appends and depth -2 inserts first.
		/// </summary>
		public virtual void AddWidget(Widget widget, int depth)
		{
            if (depth < 0) depth = 0;
            widget.SetParent(this);
            if (depth >= mWidgets.Count)
            {
                mWidgets.Add(widget);
            }
            else
            {
                mWidgets.Insert(depth, widget);
            }
		}

        public void AddWidget(Widget widget)
        {
            AddWidget(widget, mWidgets.Count);
        }

		public virtual void RemoveWidget(Widget widget)
		{
			if (mWidgets.Contains(widget))
			{
                mWidgets.Remove(widget);
			}
		}

        public override void Update()
        {
            base.Update();

            foreach (Widget widget in mWidgets)
            {
                widget.Update();
            }
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);
        }

        protected void DrawChildren(Point location, Color color)
        {
            // Children are drawn relative to this container's position inside its parent.
            Point myLocation = new Point(location.X + LocalRect.X, location.Y + LocalRect.Y);

            foreach (Widget widget in mWidgets)
            {
                widget.Draw(myLocation, color);
            }
        }

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
            bool handled = base.HandleInput(keys, mouse);
            // Children get input in list order after the container's own handling; the first child
            // that returns true stops the loop, so later children miss that frame's input.
            foreach (Widget widget in mWidgets)
            {
                if (widget.HandleInput(keys, mouse))
                {
                    return true;
                }
            }
            return handled;
		}

        public override void UpdateWorldPos(Point location)
        {
            // This container's position is updated first, so children follow it in the same frame.
            base.UpdateWorldPos(location);
            foreach (Widget widget in mWidgets)
            {
                widget.UpdateWorldPos(WorldPosition);
            }
        }

        public override Widget GetTopMostWidgetUnder(Point point)
        {
            Widget retval = null;

            Widget potential;
            // Scans every child and keeps the last match, so the child drawn last wins where
            // children overlap; only with no match does the container test itself.
            foreach (Widget widget in mWidgets)
            {
                potential = widget.GetTopMostWidgetUnder(point);
                if (potential != null) retval = potential;
            }

            if (retval != null)
            {
                return retval;
            }
            return base.GetTopMostWidgetUnder(point);
        }
    }
}
