/*
 * Holds option objects for windows and file dialogs, a window widget that draws a framed, titled
 * container and can be dragged or resized with the mouse, and a file dialog built on it. A left
 * press inside the window that no child handles starts a drag. GetDragArea classifies the press
 * point and SetMouseRef stores the offset to the grabbed edge. While the button stays held, each
 * HandleInput call moves or resizes the window and tells its children to resize; on release the
 * parent gets a drag-end message. The file dialog lists folders and files under the data path in a
 * scrolling list, moves between folders, copies a picked file name into a text entry, and on
 * Return sends its configured message with the joined path before closing.
 */
using System.Collections.Generic;
using Jalromex.Input;
using System.Drawing;

namespace Jalromex.UI
{
    /// <summary>
    /// Window keeps a reference to this object, so later changes to it, such as FileDialog
    /// rewriting Title, take effect on the live window.
    /// </summary>
    public class WindowInitData : WidgetInitData
    {
        private string mTitle = null;
        /// <summary>
        /// By default a window can be moved, is not kept on top, cannot be resized and has no close
        /// button.
        /// </summary>
        private bool mMoveable = true;
        private bool mAlwaysOnTop = false;
        private bool mResizeable = false;
        private bool mCloseButton = false;

        public string Title { get { return mTitle; } set { mTitle = value; } }
        public bool Moveable { get { return mMoveable; } set { mMoveable = value; } }
        public bool AlwaysOnTop { get { return mAlwaysOnTop; } set { mAlwaysOnTop = value; } }
        public bool Resizeable { get { return mResizeable; } set { mResizeable = value; } }
        public bool CloseButton { get { return mCloseButton; } set { mCloseButton = value; } }
        
        public WindowInitData()
        {
        }
    }

    /// <summary>
    /// Message and its two data values are what Completed sends; both data values are -1 unless
    /// set.
    /// </summary>
    public class FileDialogInitData : WindowInitData
    {
        private MessageType mMessage = MessageType.User;
        private int mMessageData1 = -1;
        private int mMessageData2 = -1;
        /// <summary>
        /// Appended straight onto Program.DataPath with no separator added.
        /// </summary>
        private string mBasePath = "";
        /// <summary>
        /// Passed as the search pattern to Directory.GetFiles.
        /// </summary>
        private string mFileMask = "*.*";
        private string mFilename = "";

        public string BasePath { get { return mBasePath; } set { mBasePath = value; } }
        public string FileMask { get { return mFileMask; } set { mFileMask = value; } }
        public string Filename { get { return mFilename; } set { mFilename = value; } }
        public int MessageData1 { get { return mMessageData1; } set { mMessageData1 = value; } }
        public int MessageData2 { get { return mMessageData2; } set { mMessageData2 = value; } }
        public MessageType Message { get { return mMessage; } set { mMessage = value; } }
        
        public FileDialogInitData()
        {
        }
    }
    
    public class Window : WidgetContainer
    {
        #region Private Data
        private WindowInitData mData = null;
        /// <summary>
        /// True from a left press inside the window until the left button is seen released.
        /// </summary>
        private bool mDragged = false;
        /// <summary>
        /// Which part of the window the current drag grabbed; it decides between moving and which
        /// edges resize.
        /// </summary>
        private Area mDragArea = Area.Centre;
        /// <summary>
        /// Each resize helper adds this to the cursor, so the grabbed edge keeps its starting
        /// distance from the pointer; only the axes of the grabbed area are written, the other
        /// keeps an older value.
        /// </summary>
        private Point mMouseRef = new Point(); // The point from which the mouse is offset, for dragging and resizing
        #endregion
        
        #region Constants
        /// <summary>
        /// Depth of the frame band where a press resizes instead of moving; separate from the
        /// window image's drawn border.
        /// </summary>
        static readonly private int mBorderSize = 4;
        /// <summary>
        /// This many pixels along each edge from a corner count as that corner, making diagonal
        /// resizing easier to grab.
        /// </summary>
        static readonly private int mCornerSize = 16;
        /// <summary>
        /// Smallest width or height any resize helper produces.
        /// </summary>
        static readonly private int mMinSize = 64;
        #endregion
        
        #region Public Properties
        public string Title { get { return mData.Title; } }
        public bool AlwaysOnTop { get { return mData.AlwaysOnTop; } }
        #endregion
        
        #region Constructors
        public Window(UI manager,
                      Rectangle rect,
                      WindowInitData initData) : base (manager, rect, initData)
        {
            mData = initData;
            
            if (mData.CloseButton)
            {
                // Close button
                ButtonInitData closeButtonInitData = new ButtonInitData();
                // Releasing the button sends Close, which ReceiveMessage below turns into removing
                // the window.
                closeButtonInitData.OnReleasedMessage = MessageType.Close;
                closeButtonInitData.Parent = this;
                closeButtonInitData.Name = "CloseWindow";
                closeButtonInitData.Sticky = false;
                closeButtonInitData.Tooltip = "Close";
                int closeBorderSize = 10;
                // A 10-pixel square just inside the image border at top right; e.g. width 200 and
                // border 4 give X = 186, Y = 4.
                Button closeButton = new Button(manager,
                    new Rectangle(Width - ( manager.BaseWindowImage.Border + closeBorderSize), manager.BaseWindowImage.Border, closeBorderSize, closeBorderSize),
                    closeButtonInitData);
                                        
                AddWidget(closeButton);
            }
        }
        #endregion

        enum Area { TopLeft, Top, TopRight, Left, Centre, Bar, Right, BottomLeft, Bottom, BottomRight, Outside };

        #region Draw()
        public override void Draw(Point location, Color color)
        {
            // Base drawing first, then the window image, then the clipped title and children on
            // top.
            base.Draw(location, color);

            Rectangle Rect;

            if (Manager.BaseWindowImage != null)
            {
                // LocalRect is relative to the parent, so the location offset puts it in screen
                // space.
                Rect = LocalRect;
                Rect.X += location.X;
                Rect.Y += location.Y;
                Manager.BaseWindowImage.DrawInside(Rect, color);
            }


            // Children and the title are clipped to the area inside the window image's border;
            // with no window image there is no border.
            int border = Manager.BaseWindowImage != null ? Manager.BaseWindowImage.Border : 0;
            // Example: border 4 on a 200×100 window gives a 192×92 mask inset 4 pixels on each
            // side.
            Rectangle borderedArea = GetRelativeRect(location);
            borderedArea.X += border;
            borderedArea.Y += border;
            borderedArea.Width -= 2 * border;
            borderedArea.Height -= 2 * border;
            StartMask(borderedArea);

            string shortenedTitle = Title;
            if (shortenedTitle != null)
            {
                // The title is cut to the width inside both borders, then printed at the top-left
                // inside the border.
                shortenedTitle = Manager.ShrinkTitle( shortenedTitle, Width - (border * 2));
                Manager.Font.PrintString(shortenedTitle,
                    LocalPosition.X + location.X + border,
                    LocalPosition.Y + location.Y + border,
                    color, true);
            }

            // Children are drawn after the title and inside the same mask, so they cover it where
            // they overlap; EndMask must follow to pair with StartMask.
            DrawChildren(location, color);
            
            EndMask();
        }
        #endregion

        #region HandleInput()
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // A drag in progress takes the input before children see it, so a child cannot take
            // the mouse mid-drag.
            if (mDragged)
            {
                if (mouse.LButtonHeld)
                {
                    Rectangle newRect;

                    switch (mDragArea)
                    {
                        case Area.TopLeft:
                            if (mData.Resizeable)
                            {
                                // Each helper reads LocalRect and mMouseRef rather than the
                                // incoming copy's edges, so chaining a horizontal and a vertical
                                // helper changes both axes.
                                newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Top:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.TopRight:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeRight(mouse, newRect);
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Left:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Centre:
                        case Area.Bar:
                            if (mData.Moveable)
                            {
                                // Moves by this frame's mouse movement instead of using mMouseRef;
                                // e.g. movement (3, -2) shifts the window 3 right and 2 up.
                                LocalPosition = LocalRect.Location + new Size(mouse.Movement);
                            }
                            break;
                        case Area.Right:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeRight(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.BottomLeft:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                newRect = ResizeBottom(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Bottom:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeBottom(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.BottomRight:
                            if (mData.Resizeable)
                            {
                                newRect = LocalRect;
                                newRect = ResizeBottom(mouse, newRect);
                                newRect = ResizeRight(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Outside:
                            // This doesn't make much sense in the context of a window
                            break;
                    }
                    
                    // Every child gets OnResize on each held frame, plain moves included.
                    foreach (Widget widget in mWidgets)
                    {
                        widget.ReceiveMessage(this, MessageType.OnResize, 0, 0, null);
                    }
                    
                    // Reports the input consumed while dragging, so nothing else handles this
                    // frame's mouse.
                    return true;
                }
                else
                {
                    // Release ends the drag and tells the parent; the same call then goes on to
                    // normal handling below.
                    mDragged = false;
                    Manager.SendMessage(this, mData.Parent, MessageType.WindowDragEnd, 0, 0, null);
                }
            }

            // Children and base handling come first; only an unhandled press can start a drag.
            bool handled = base.HandleInput(keys, mouse);
            
            if (!handled)
            {               
                // Check widgets
                if (Contains(mouse.Position))
                {
                    // Check window movement
                    if (!mDragged)
                    {
                        // Only a fresh press starts a drag, so a button already held when the
                        // cursor enters does not grab the window.
                        if (mouse.LButtonJustPressed && !mDragged)
                        {
                            mDragged = true;
                            // Area and edge offset are fixed at the press point and stay the same
                            // for the whole drag.
                            mDragArea = GetDragArea(mouse.Position);
                            SetMouseRef(mouse);
                            Manager.SendMessage(this, mData.Parent, MessageType.WindowDragStart, 0, 0, null);
                            
                            handled = true;
                        }
                    }
                }
            }
            
            return handled;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Centre, Bar and Outside store nothing, since moving uses mouse movement. Example: right
        /// edge at 300 and press at 297 give mMouseRef.X = 3, keeping the edge 3 pixels right of
        /// the cursor.
        /// </summary>
        private void SetMouseRef(MouseStateRecorder mouse)
        {
            switch (mDragArea)
            {
                case Area.TopLeft:
                    mMouseRef.Y = LocalRect.Top - mouse.Y;
                    mMouseRef.X = LocalRect.Left - mouse.X;
                    break;
                case Area.Top:
                    mMouseRef.Y = LocalRect.Top - mouse.Y;
                    break;
                case Area.TopRight:
                    mMouseRef.Y = LocalRect.Top - mouse.Y;
                    mMouseRef.X = LocalRect.Right - mouse.X;
                    break;
                case Area.Left:
                    mMouseRef.X = LocalRect.Left - mouse.X;
                    break;
                case Area.Right:
                    mMouseRef.X = LocalRect.Right - mouse.X;
                    break;
                case Area.BottomLeft:
                    mMouseRef.Y = LocalRect.Bottom - mouse.Y;
                    mMouseRef.X = LocalRect.Left - mouse.X;
                    break;
                case Area.Bottom:
                    mMouseRef.Y = LocalRect.Bottom - mouse.Y;
                    break;
                case Area.BottomRight:
                    mMouseRef.X = LocalRect.Right - mouse.X;
                    mMouseRef.Y = LocalRect.Bottom - mouse.Y;
                    break;
            }
        }
        
        /// <summary>
        /// Top stays put and height follows the cursor, clamped to mMinSize; e.g. top 100, cursor Y
        /// 250, offset 2 give height 152.
        /// </summary>
        private Rectangle ResizeBottom(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.Y = LocalRect.Top;
            newRect.Height = mouse.Y - LocalRect.Top + mMouseRef.Y;
            
            if (newRect.Height < mMinSize)
            {
                newRect.Height = mMinSize;
            }
            return newRect;
        }
        
        /// <summary>
        /// Left stays put and width follows the cursor, clamped to mMinSize in the same way.
        /// </summary>
        private Rectangle ResizeRight(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.X = LocalRect.Left;
            newRect.Width = mouse.X - LocalRect.Left + mMouseRef.X;
            if (newRect.Width < mMinSize)
            {
                newRect.Width = mMinSize;
            }
            return newRect;
        }
        
        /// <summary>
        /// Bottom stays put while the top follows the cursor; e.g. bottom 300, cursor 260, offset 0
        /// give height 40, clamped to 64 with Y moved to 236 so the bottom does not shift.
        /// </summary>
        private Rectangle ResizeTop(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.Y = mouse.Y + mMouseRef.Y;
            newRect.Height = LocalRect.Bottom - mouse.Y - mMouseRef.Y;
            
            if (newRect.Height < mMinSize)
            {
                newRect.Height = mMinSize;
                newRect.Y = LocalRect.Bottom - mMinSize;
            }
            return newRect;
        }
        
        /// <summary>
        /// Right stays put while the left edge follows the cursor; when clamped, X is recomputed so
        /// the right edge does not shift.
        /// </summary>
        private Rectangle ResizeLeft(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.X = mouse.X + mMouseRef.X;
            newRect.Width = LocalRect.Right - mouse.X - mMouseRef.X;
            
            if (newRect.Width < mMinSize)
            {
                newRect.Width = mMinSize;
                newRect.X = LocalRect.Right - mMinSize;
            }
            return newRect;
        }

        /// <summary>
        /// Points outside give Outside; inside the inner rectangle, the first font line is the
        /// title bar and the rest is Centre; the frame band splits into eight edge and corner
        /// zones.
        /// </summary>
        private Area GetDragArea(Point point)
        {
            if (!Contains(point))
                return Area.Outside;

            // Uses WorldRect, the window's absolute rectangle, since the mouse position is tested
            // against it.
            Rectangle inner = new Rectangle(WorldRect.X + mBorderSize,
                                            WorldRect.Y + mBorderSize,
                                            WorldRect.Width - 2 * mBorderSize,
                                            WorldRect.Height - 2 * mBorderSize);
            if (inner.Contains(point))
            {
                // Draggable title bar
                if (point.Y < inner.Top + Manager.Font.LineHeight)
                    return Area.Bar;
                else
                    return Area.Centre;
            }

            Rectangle outer = WorldRect;

            // Only frame-band points reach here. Example: 200×100 window at (0,0): (190, 2) is in
            // the top rows and past 184, so TopRight; (2, 50) is in the middle rows and below 16,
            // so Left.
            if (point.Y < outer.Top + mCornerSize)
            {
                if (point.X < outer.Left + mCornerSize)
                    return Area.TopLeft;
                else if (point.X < outer.Right - mCornerSize)
                    return Area.Top;
                else
                    return Area.TopRight;
            }
            else if (point.Y < outer.Bottom - mCornerSize)
            {
                // In the middle rows a band point is either at the left edge or the right edge, so
                // one test splits them.
                if (point.X < outer.Left + mCornerSize)
                    return Area.Left;
                else
                    return Area.Right;
            }
            else
            {
                if (point.X < outer.Left + mCornerSize)
                    return Area.BottomLeft;
                else if (point.X < outer.Right - mCornerSize)
                    return Area.Bottom;
                else
                    return Area.BottomRight;
            }
        }
        #endregion

        /// <summary>
        /// Close from any sender removes this window from the manager; all other messages go to the
        /// base container.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            if (message == MessageType.Close)
            {
                Manager.RemoveWindow(this);
                
                return true;
            }
            else
                return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
    
    public class FileDialog : Window
    {
        #region Private Member Data
        /// <summary>
        /// The dialog is stacked top to bottom as title bar, file list and text entry; these
        /// heights split rect.Height between them.
        /// </summary>
        private int mTitleBarHeight;
        private int mTextBarHeight;
        private int mFileAreaHeight;
        
        /// <summary>
        /// The same object the base Window holds, kept here with the file-dialog type; it hides the
        /// base field of the same name.
        /// </summary>
        private FileDialogInitData mData = null;
        private ScrollBarY mScrollBarY = null;
        private TextListWidget mTextWidget = null;
        private TextEntryWidget mTextEntryWidget = null;
        
        /// <summary>
        /// Entries relative to the current folder; Populate refills both on every folder change.
        /// </summary>
        private List<string> mFileList = new List<string>();
        private List<string> mDirectoryList = new List<string>();
        #endregion

        #region Public Properties
        /// <summary>
        /// The base path and the typed name are joined with the platform's separator; an empty base
        /// path gives a leading separator.
        /// </summary>
        public string Result { get { return mData.BasePath + System.IO.Path.DirectorySeparatorChar + mTextEntryWidget.Text; } }
        #endregion
        
        #region Constructors
        public FileDialog(UI ui, Rectangle rect, FileDialogInitData initData) : base (ui, rect, initData)
        {
            // Set after the base constructor has stored this object, but Window reads Resizeable
            // only when handling input, so resizing is still off.
            initData.Resizeable = false;
            mData = initData;
            
            // Needs a window image on the manager, since its border is read directly.
            int borderWidth = Manager.BaseWindowImage.Border;
            int cornerWidth = 2 * borderWidth;
            
            // Example: line height 16 gives a 20-pixel title bar; with a pressed-button border of
            // 3 the text bar is 22, so a 300-high dialog has a 258-pixel file area.
            mTitleBarHeight = ui.Font.LineHeight + 4;
            mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;
            mFileAreaHeight = rect.Height - mTextBarHeight - mTitleBarHeight;
            
            // Scroll Bar
            ScrollBarYInitData scrollBarInitData = new ScrollBarYInitData();
            // Starts empty; Populate sets the real data height and recalibrates.
            scrollBarInitData.DataHeight = 0;
            scrollBarInitData.Name = mData.Name + "ScrollBarY";
            scrollBarInitData.Size = 12;
            // 12 wide, 3 pixels in from the right edge, covering the file area.
            Rectangle scrollBarRect = new Rectangle(rect.Width - scrollBarInitData.Size - 3, mTitleBarHeight, scrollBarInitData.Size, mFileAreaHeight);
            mScrollBarY = new ScrollBarY(ui, scrollBarRect, scrollBarInitData);
            AddWidget(mScrollBarY);
            
            // Text list
            TextWidgetInitData textInitData = new TextWidgetInitData();
            textInitData.Name = mData.Name + "Text";
            Rectangle textRect = new Rectangle(4, mTitleBarHeight, rect.Width - scrollBarInitData.Size - 6, mFileAreaHeight);
            mTextWidget = new TextListWidget(ui, textRect, textInitData);
            AddWidget(mTextWidget);
            // Populate touches only the scroll bar and the list, both built above, so it must stay
            // after them.
            Populate();
            
            // Text entry
            WidgetInitData textEntryInitData = new WidgetInitData();
            textEntryInitData.Name = mData.Name + "TextEntry";
            // Sits at the bottom and spans the width inside both borders, widened by one pixel on
            // each side.
            Rectangle textEntryRect = new Rectangle(borderWidth - 1, rect.Height - mTextBarHeight, rect.Width - cornerWidth + 2, mTextBarHeight - 2);
            mTextEntryWidget = new TextEntryWidget(ui, textEntryRect, textEntryInitData, true, true, true);
            AddWidget(mTextEntryWidget);
        }
        #endregion
        
        #region Update()
        public override void Update()
        {
            base.Update();
            
            // Rebuilt on every update so the title follows folder navigation.
            mData.Title = string.Format("Contents of {0}:", mData.BasePath);
            // The list is offset by the negative scroll position, so scrolling down moves the text
            // up.
            mTextWidget.OffsetY = -mScrollBarY.StartY;

            // Directory change or file selected
            if (mTextWidget.Result != null)
            {
                // Populate wraps every folder entry in font markup starting with '{', so any entry
                // starting with that character takes this branch.
                if (mTextWidget.Result.StartsWith("{"))
                {
                    // Directory change
                    string deformatted = Manager.Font.Deformat(mTextWidget.Result);
                    // Cleared before repopulating so the same selection is not handled again on
                    // the next update.
                    mTextWidget.Deselect();
                                        
                    // Drops the last separator and what follows it, or empties BasePath when none
                    // is left; with a backslash separator, "\maps\town" becomes "\maps", then "".
                    if (deformatted == @"..\")
                    {
                        if (!mData.BasePath.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                        {
                            mData.BasePath = "";
                        }
                        else
                        {
                            mData.BasePath = mData.BasePath.Substring(0, mData.BasePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                        }
                        Populate();
                    }
                    else
                    {
                        // Directory names keep their leading separator when stripped, so appending
                        // them builds a separator-joined path.
                        mData.BasePath += deformatted;
                        // Folder names keep their leading separator from Populate, so appending
                        // one goes a level deeper.
                        Populate();
                    }
                }
                else
                {
                    // The picked file name goes into the entry box, and clearing the selection
                    // stops it being copied again next update.
                    mTextEntryWidget.Text = mTextWidget.Result;
                    mTextWidget.Deselect();
                }
            }
        }
        #endregion

        #region HandleInput()
        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {            
            // The base result is ignored and true is always returned, so the dialog consumes all
            // input it is given.
            bool result = base.HandleInput(keys, mouse);

            // Return key completes the entry
            if (keys.KeyJustPressed(SdlDotNet.Input.Key.Return))
            {
                // Completed sends the result and removes the dialog, so Return closes it.
                Completed();
            }

            return true;
        }
        #endregion

        #region Private Functions
        private void Populate()
        {
            string dataPath = Program.DataPath + mData.BasePath;
            
            // Files
            mFileList.Clear();
            // Directory.GetFiles and GetDirectories throw if the folder does not exist, and
            // nothing here catches that.
            string[] files = System.IO.Directory.GetFiles(dataPath, mData.FileMask);
            for (int i = 0; i < files.Length; i++)
            {
                // Strips the data path prefix and then one leading separator; e.g. data path
                // "data\maps" turns "data\maps\a.map" into "a.map".
                files[i] = files[i].Remove(0, dataPath.Length);
                
                if (files[i].StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    files[i] = files[i].Substring(1);
                }

            }
            mFileList.AddRange(files);
            
            // Directories
            mDirectoryList.Clear();
            // Full paths are returned; the loop below cuts them to names that keep their leading
            // separator.
            string[] directories = System.IO.Directory.GetDirectories(dataPath);
            mDirectoryList.AddRange(directories);
            
            // We don't want to display the .svn directory, wherever it sorts!
            mDirectoryList.RemoveAll(directory => System.IO.Path.GetFileName(directory) == ".svn");
            
            for (int i = 0; i < mDirectoryList.Count; i++)
            {
                mDirectoryList[i] = mDirectoryList[i].Remove(0, dataPath.Length);
            }
            
            // Add ".."
            if (dataPath.Length > 1)
            {
                // ".." is added whenever the combined path is longer than one character, so it
                // also appears with an empty BasePath.
                mDirectoryList.Insert(0, @"..\");
            }
            
            // Directory formatting
            for (int i = 0; i < mDirectoryList.Count; i++)
            {
                // This markup is how Update tells folders from files, and what Font.Deformat
                // strips back off.
                mDirectoryList[i] = "{c33ff33}" + mDirectoryList[i] + "{cffffff}";
            }
            
            // Example: 3 folder entries and 10 files at line height 16 give a data height of 208
            // pixels.
            int lines = mFileList.Count + mDirectoryList.Count;
            
            mScrollBarY.DataHeight = lines * Manager.Font.LineHeight;
            mScrollBarY.Recalibrate();
            
            mTextWidget.Clear();
            // Folders are listed before files.
            mTextWidget.AddStrings(mDirectoryList);
            mTextWidget.AddStrings(mFileList);
        }

        /// <summary>
        /// Cuts characters from the middle and puts "..." there, widening the cut right then left
        /// alternately until the font width fits or the cut reaches an end. The body runs at least
        /// once. Example: for length 10, start 5 and end 6, the first pass moves end to 7 and keeps
        /// characters 0–4 and 7–9. If it stops at an end, the last attempt is returned even if
        /// still too wide; lengths 0 and 1 come back unchanged.
        /// </summary>
        private string ShortenString(int desiredPixelWidth, string toShorten)
        {
            string shrunken = toShorten;
            int attemptedWidth = Manager.Font.GetStringWidth(shrunken);
            int deltaWidth = 0;
            int length = toShorten.Length;
            int sanityCheck = 0;

            int start = length / 2;
            int end = start + 1;

            do 
            {
                sanityCheck++;
                
                if (sanityCheck % 2 == 0)
                    start--;
                else
                    end++;
                
                if (start < 0 || end >= length)
                {
                    break;
                }
                
                shrunken = string.Format("{0}...{1}", toShorten.Substring(0, start), toShorten.Substring(end));
                
                attemptedWidth = Manager.Font.GetStringWidth(shrunken);
            } while (attemptedWidth > desiredPixelWidth);

            return shrunken;
        }
        
        public void Completed()
        {
            // Sends the configured message and data values with Result as the data object and null
            // as the target, then closes the dialog.
            Manager.SendMessage(this, null, mData.Message, mData.MessageData1, mData.MessageData2, Result);
            Manager.RemoveWindow(this);
        }
        #endregion

    }
}
