/*
 * Manages a stack of windows for one UI layer. List order is draw order: the last window is drawn
 * on top and is offered input first. Update runs each frame in a fixed order: it positions and
 * updates the windows, routes input top-down until one window claims it and raises that window,
 * picks the tooltip widget, moves always-on-top windows to the end, then applies deferred removals
 * and additions. Widgets report events through SendMessage, which falls back to OnMessageEvent.
 * The class also holds the shared font and the frame images widgets draw with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class UI
    {
        Rectangle mRect;
        BitmapFont mFont;

        /// <summary>
        /// Recomputed on each Update as the topmost widget under the mouse; null when there is
        /// none.
        /// </summary>
        Widget mTooltipWidget = null;

        /// <summary>
        /// These stay null until their setters are called; widgets such as ScrollBarY draw with
        /// them.
        /// </summary>
        GraphicBox mBaseWindowImage = null;
        GraphicBox mBaseButtonImage = null;
        GraphicBox mBaseButtonPressedImage = null;

        public UI(Rectangle rect, BitmapFont font)
        {
            mRect = rect;
            mFont = font;
        }

        public Widget TooltipWidget
        {
            get { return mTooltipWidget; }
            set
            {
                mTooltipWidget = value;
            }
        }

        public GraphicBox BaseWindowImage { get { return mBaseWindowImage; } }

        public void SetBaseWindowImage(GraphicBox image)
        {
            mBaseWindowImage = image;
        }

        public GraphicBox BaseButtonImage { get { return mBaseButtonImage; } }

        public void SetBaseButtonImage(GraphicBox image)
        {
            mBaseButtonImage = image;
        }

        public GraphicBox BaseButtonPressedImage { get { return mBaseButtonPressedImage; } }

        public void SetBaseButtonPressedImage(GraphicBox image)
        {
            mBaseButtonPressedImage = image;
        }

        public string ShrinkTitle(string title, int width)
        {
            // Trims one character at a time until the title fits the width or is three characters
            // long, and keeps a trailing ellipsis. E.g. a too-wide 'Window' becomes 'Windo.', then
            // 'Wind..', then 'Win...', then 'Wi...', and at most it shrinks to '...'.
            while (title.Length > 3 && Font.GetStringWidth(title) > width)
            {
                if (title.EndsWith("..."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 3, 1);
                }
                else if (title.EndsWith(".."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 2, 1);
                    title += ".";
                }
                else if (title.EndsWith("."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 1, 1);
                    title += ".";
                }
                else
                {
                    title = title.Remove(title.Length - 1, 1);
                    title += ".";
                }
            }
            return title;
        }


        public Rectangle Rect
        {
            get { return mRect; }
            set
            {
                mRect = value;
            }
        }

        public BitmapFont Font { get { return mFont; } }

        #region Window Management
        /// <summary>
        /// OnMessageEvent receives every message that has no destination or that the destination's
        /// ReceiveMessage returned false for.
        /// </summary>
        public delegate void MessageEventHandler(Widget SourceWidget, MessageType messageType, int data1, int data2, object dataObject);

        public MessageEventHandler OnMessageEvent = null;


        /// <summary>
        /// Ordered bottom to top: Draw walks the list from the front, and input is offered from the
        /// end.
        /// </summary>
        List<Window> mWindows = new List<Window>();
        /// <summary>
        /// RemoveWindow and AddWindowDeferred queue windows here; Tidy applies the queues at the
        /// end of Update.
        /// </summary>
        List<Window> mWindowRemovals = new List<Window>();
        List<Window> mWindowAdds = new List<Window>();

        protected List<Window> Windows { get { return mWindows; } }

        public void AddWindow(Window window, int depth)
        {
            // Depth is an index into the list. A negative depth is treated as 0 (the bottom), and
            // any depth at or past the count appends the window on top.
            if (depth < 0)
                depth = 0;

            if (depth >= mWindows.Count)
            {
                mWindows.Add(window);
            }
            else
            {
                mWindows.Insert(depth, window);
            }
        }

        public void AddWindow(Window window)
        {
            AddWindow(window, mWindows.Count);
        }

        public void AddWindowDeferred(Window window)
        {
            mWindowAdds.Add(window);
        }

        public virtual void RemoveWindow(Window window)
        {
            // Only windows already in the list are queued, and they leave at the end of the next
            // Update. A window queued twice is removed once, because the second List.Remove finds
            // nothing.
            if (mWindows.Contains(window))
            {
                mWindowRemovals.Add(window);
            }
        }

        /// <summary>
        /// Matches the exact name and returns at the first match; an empty list gives false.
        /// </summary>
        public bool ContainsWindow(string name)
        {
            foreach (Window window in mWindows)
            {
                if (window.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public void SendMessage(Widget SourceWidget, Widget DestinationWidget, MessageType messageType, int data1, int data2, object dataObject)
        {
            bool messageReceived = false;

            // Falls back to OnMessageEvent, if one is set, when there is no destination or the
            // destination returns false.
            if (DestinationWidget != null)
            {
                messageReceived = DestinationWidget.ReceiveMessage(SourceWidget, messageType, data1, data2, dataObject);
            }

            if (!messageReceived && OnMessageEvent != null)
            {
                OnMessageEvent(SourceWidget, messageType, data1, data2, dataObject);
            }
        }
        #endregion

        public bool Update(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool inputHandled = false;

            // Windows are positioned and updated before input, so hit tests use this frame's world
            // positions.
            mTooltipWidget = null;

            UpdateWindows();
            inputHandled = HandleInput(keys, mouse);
            FindToolTip(mouse);

            // Sorting runs after input, so a window just raised by a click still sits below the
            // always-on-top windows.
            SortWindows();

            Tidy();
            return inputHandled;
        }

        private void Tidy()
        {
            // Removals run before additions, so a window that is both removed and deferred-added
            // in one frame ends up in the list once, on top.
            foreach (Window window in mWindowRemovals)
            {
                mWindows.Remove(window);
            }
            mWindowRemovals.Clear();

            foreach (Window window in mWindowAdds)
            {
                mWindows.Add(window);
            }
            mWindowAdds.Clear();
        }

        private void SortWindows()
        {
            // Moves each always-on-top window to the end and keeps their relative order. After a
            // move, i stays put because the next window slides into slot i, and Counter limits the
            // loop to one pass over the count. E.g. [A*, B, C*] becomes [B, A*, C*].
            int i = 0;

            for (int Counter = 0; Counter < mWindows.Count; Counter++)
            {
                Window window = mWindows[i];

                if (window.AlwaysOnTop)
                {
                    mWindows.Remove(window);
                    mWindows.Add(window);
                    i--;
                }
                i++;
            }
        }

        private void FindToolTip(MouseStateRecorder mouse)
        {
            // Walks bottom to top and keeps the last hit, so the tooltip comes from the topmost
            // visible window under the mouse; hidden windows are skipped.
            mTooltipWidget = null;

            for (int i = 0; i < mWindows.Count; i++)
            {
                Window window = mWindows[i];

                if (window.Hidden == false)
                {
                    Widget chosen = window.GetTopMostWidgetUnder(mouse.Position);
                    if (chosen != null)
                    {
                        mTooltipWidget = chosen;
                    }
                }
            }
        }

        /// <summary>
        /// Processes all of the input for the UI. Will forward events to the 
        /// various widgets and triggers events from those widgets to be sent to 
        /// the master event handler of this UI.
        /// </summary>
        /// <returns>Whether a widget received the main input event or not.
        /// Non widgets do not trigger this. </returns>
        private bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool inputHandled = false;

            // Offers input top-down. The first visible window that claims it is moved to the end
            // and the loop stops, so the windows below it get no input this frame.
            for (int i = mWindows.Count - 1; i >= 0; i--)
            {
                Window window = mWindows[i];

                if (window.Hidden == false)
                {
                    if (window.HandleInput(keys, mouse))
                    {
                        mWindows.Remove(window);
                        mWindows.Add(window);
                        inputHandled = true;
                        break;
                    }
                }
            }

            return inputHandled;
        }

        private void UpdateWindows()
        {
            for (int i = mWindows.Count - 1; i >= 0; i--)
            {
                Window window = mWindows[i];

                window.UpdateWorldPos(Rect.Location);
                window.Update();
            }
        }

        public void Draw(Point location, Color color)
        {
            foreach (Window window in mWindows)
            {
                // Windows with zero alpha are skipped; the others draw with the caller's colour
                // but the window's own alpha.
                if (window.Alpha > 0)
                {
                    Color c = Color.FromArgb(window.Alpha, color);
                    window.Draw(location, c);
                }
            }
        }
    }
}
