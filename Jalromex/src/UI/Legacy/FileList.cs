/*
 * A mouse-driven browser over a folder under the program's data path, listing subfolders before
 * files and showing only the rows that fit the scroll position. Populate reads the folder and
 * rebuilds the lists. BuildDisplayList cuts the visible part into mDisplayList with a color per
 * row. Update hit-tests those rows each frame, entering folders or recording a chosen file in
 * mResult. Row colors double as the row's kind, YellowGreen for folders and White for files. Paths
 * keep backslashes and are converted only when the file system is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using SdlDotNet.Input;

using Jalromex.Drawing;

namespace Jalromex.UI.Legacy
{
    public class FileList
    {
        protected Rectangle mDimensions = new Rectangle(0, 0, 0, 0);
        protected string mPath;
        protected string mMask;

        protected string[] mFileList = null;
        protected string[] mDirectoryList = null;
        protected string mTitle = null;

        /// <summary>
        /// Row pitch and header height follow the font: a 10 px line gives 12 px rows and a 16 px
        /// header.
        /// </summary>
        protected int mListSpacing { get { return mFont.LineHeight + 2; } }
        protected int mHeaderSize { get { return mListSpacing + 4; } }

        protected GraphicBox mBackgroundBox = null;
        protected BitmapFont mFont = null;

        protected string[] mDisplayList = null;
        protected Color[] mDisplayListColors = null;

        protected string mResult = null;

        protected ScrollBarY mScrollBarY = null;
        protected int mFooterSize = 4;

        /// <summary>
        /// Display-row indices, -1 for none, reset at the start of every Update, so mSelected is
        /// set only on the frame of a click.
        /// </summary>
        protected int mHighlight = -1;
        protected int mSelected = - 1;

        /// <summary>
        /// Set by a click and cleared once the primary button is up, so holding the button selects
        /// just once.
        /// </summary>
        protected bool mDebounce = false;

        public FileList(string path, string mask, GraphicBox box, BitmapFont font, Rectangle dimensions, string scrollBarFileName)
        {
            mPath = path.Replace('/', '\\');
            mMask = mask;
            mBackgroundBox = box;
            mFont = font;
            mDimensions = dimensions;
            // Sizes are clamped to at least 100 by 100 before the scrollbar is placed from them.
            CheckDimensions();

            // The scrollbar sits 16 px in from the right edge and spans the list area between
            // header and footer.
            mScrollBarY = new ScrollBarY(scrollBarFileName, mDimensions.X + mDimensions.Width - 16, mDimensions.Y + mHeaderSize,
                mDimensions.Height - mHeaderSize - mFooterSize, 0);

            try
            {
                Populate(mPath, mMask);
            }
            catch (Exception ex)
            {
                // A failed read leaves one red row holding the message. Red matches neither row
                // kind in Update, so clicking it changes no path or result.
                mFileList = new string[1];
                mFileList[0] = "ERROR: " + ex.Message;
                mDirectoryList = new string[1];
                mDirectoryList[0] = "ERROR";
                mDisplayList = mFileList;
                mDisplayListColors = new Color[1];
                mDisplayListColors[0] = Color.Red;
            }
        }

        public virtual void Update()
        {
            if (!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
                mDebounce = false;
            mHighlight = -1;
            mSelected = -1;

            int x = Mouse.MousePosition.X;
            int y = Mouse.MousePosition.Y;

            if (RectContains(mDimensions, x, y))
            {
                Rectangle listItemRect = new Rectangle();

                // mDisplayList[i] is drawn at display row i, so its hit box is rebuilt from the
                // same offsets Draw uses and is only as wide as the shown text.
                for (int i = 0; i < mDisplayList.Length; i++)
                {
                    if (mDisplayList[i] != null)
                    {
                        listItemRect.X = mDimensions.X + 4;
                        listItemRect.Y = mDimensions.Y + mHeaderSize + mListSpacing * i;
                        listItemRect.Height = mFont.LineHeight;
                        listItemRect.Width = mFont.GetStringWidth(mDisplayList[i]);

                        if (RectContains(listItemRect, x, y))
                        {
                            mHighlight = i;
                            if (Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mDebounce)
                            {
                                mSelected = i;
                                mDebounce = true;

                                if (mDisplayListColors[i] == Color.YellowGreen)
                                {
                                    // Going up drops the last backslash segment, as maps\town to
                                    // maps. A path with no backslash goes to the data root.
                                    if (mDisplayList[i] == "..\\")
                                    {
                                        if (!mPath.Contains("\\"))
                                        {
                                            mPath = "";
                                        }
                                        else
                                        {
                                            mPath = mPath.Substring(0, mPath.LastIndexOf('\\'));
                                        }
                                        // Populate replaces mDisplayList, so the loop must stop
                                        // here rather than keep indexing the new list.
                                        Populate(mPath, mMask);
                                        break;
                                    }
                                    else
                                    {
                                        // Folder entries keep the leading separator left over from
                                        // trimming in Populate, so appending them gives a valid
                                        // relative path; at the top level it is dropped, so the
                                        // path stays relative to the data root.
                                        mPath = (mPath + mDisplayList[i]).TrimStart('\\');
                                        Populate(mPath, mMask);
                                        break;
                                    }
                                }
                                else if (mDisplayListColors[i] == Color.White)
                                {
                                    // The full name, not the row's shortened one.
                                    mResult = mFileList[mScrollBarY.ScrollY / mListSpacing + i - mDirectoryList.Length];
                                }
                            }
                        }
                    }
                }
            }

            // Scrolling only changes which rows are visible, so the display list is rebuilt
            // without rereading the folder.
            mScrollBarY.Update();
            if (mScrollBarY.Scrolled)
            {
                BuildDisplayList();
            }
        }

        /// <summary>
        /// Finished turns true once a file is clicked, and false again whenever Populate runs.
        /// </summary>
        public bool Finished { get { return (mResult != null); } }
        /// <summary>
        /// Joins folder and file with a backslash: path maps and file a.map give maps\a.map. At the
        /// data root the result starts with a backslash.
        /// </summary>
        public string Result { get { return string.Format("{0}\\{1}", mPath, mResult); } }

        public void SetPosition(int x, int y) { mDimensions.X = x; mDimensions.Y = y; }
        public void SetSize(int w, int h) { mDimensions.Width = w; mDimensions.Height = h; CheckDimensions(); }

        protected void CheckDimensions()
        {
            if (mDimensions.Width < 100) mDimensions.Width = 100;
            if (mDimensions.Height < 100) mDimensions.Height = 100;
        }

        protected void Populate(string path, string mask)
        {
            mResult = null;

            // The list keeps backslashes; the file system gets this platform's separator.
            string fullpath = System.IO.Path.Combine(Program.DataPath, path).Replace('\\', Path.DirectorySeparatorChar);

            string[] fileList = Directory.GetFiles(fullpath, mask);
            List<string> tempList = new List<string>(fileList);
            for (int i = 0; i < tempList.Count; i++)
            {
                // Files are cut down to bare names by removing the full folder prefix and any
                // separator after it.
                tempList[i] = tempList[i].Remove(0, fullpath.Length);
                if (tempList[i].StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    tempList[i] = tempList[i].Substring(1);
                }
            }

            mFileList = tempList.ToArray();

            string[] directoryList = Directory.GetDirectories(fullpath);
            tempList.Clear();
            tempList.AddRange(directoryList);
            // A ".svn" folder is hidden wherever it sorts.
            tempList.RemoveAll(folder => Path.GetFileName(folder) == ".svn");

            for (int i = 0; i < tempList.Count; i++)
            {
                tempList[i] = tempList[i].Remove(0, fullpath.Length).Replace(Path.DirectorySeparatorChar, '\\');
            }
            directoryList = tempList.ToArray();

            // Below the data root the list gains a ..\ row at index 0, shifting real folders down
            // one. An empty or one-character path gets none.
            if (path.Length > 1)
            {
                mDirectoryList = new string[directoryList.Length + 1];
                for (int i = 0; i < directoryList.Length; i++)
                {
                    mDirectoryList[i + 1] = tempList[i];
                }

                mDirectoryList[0] = "..\\";
            }
            else
            mDirectoryList = directoryList;

            mTitle = string.Format("Index of {0}:", path);

            BuildDisplayList();
            // The scroll range covers every folder and file row: 3 folders and 5 files at 12 px
            // rows give 96 px.
            mScrollBarY.SetDataHeight((mFileList.Length + mDirectoryList.Length) * mListSpacing);
        }

        protected void BuildDisplayList()
        {
            int topPixel = mDimensions.Y + mHeaderSize;
            int pixel = topPixel;
            int bottomPixel = mDimensions.Y + mDimensions.Height - mFooterSize - mFont.LineHeight;
            // Counts rows whose top fits between header and footer. With Y 0, height 100 and 10 px
            // lines: top 16, bottom 86, (86 - 16) / 12 + 1 = 6.
            int maxLines = (bottomPixel - topPixel) / mListSpacing + 1;

            int totalRows = mFileList.Length + mDirectoryList.Length;
            // First visible row from the scroll offset. Display row i is absolute row startRow +
            // i, which Update uses to map a clicked file row back into mFileList.
            int startRow = mScrollBarY.ScrollY / mListSpacing;

            int row = startRow;

            int item = 0;

            mDisplayList = new string[maxLines];
            mDisplayListColors = new Color[maxLines];

            // Slots past the end of the data stay null, and Update and Draw skip them.
            while (pixel <= bottomPixel && row < totalRows)
            {
                string nameToBeDisplayed;

                if (row < mDirectoryList.Length)
                {
                    nameToBeDisplayed = mDirectoryList[row];
                    mDisplayListColors[item] = Color.YellowGreen;
                }
                else
                {
                    nameToBeDisplayed = mFileList[row - mDirectoryList.Length];
                    mDisplayListColors[item] = Color.White;
                }

                int nameWidth = mFont.GetStringWidth(nameToBeDisplayed);
                // Names wider than the list, less a 4 px margin on each side, are cut to fit.
                if (nameWidth > mDimensions.Width - 8)
                {
                    nameToBeDisplayed = ShortenString(mDimensions.Width - 8, nameToBeDisplayed);
                }

                mDisplayList[item] = nameToBeDisplayed;

                item++;
                pixel += mListSpacing;
                row++;
            }
        }

        protected bool RectContains(Rectangle rect, int x, int y)
        {
            // Strict comparisons, so points on any edge count as outside.
            return (x > rect.Left && x < rect.Right && y > rect.Top && y < rect.Bottom);
        }

        /// <summary>
        /// Cuts characters from the middle, growing the gap outward one side at a time, and splices
        /// "..." in until the text fits or the gap reaches an end, then returns the last attempt.
        /// </summary>
        protected string ShortenString(int desiredPixelWidth, string toShorten)
        {
            string shortString = toShorten;

            int currentStringPixelWidth = mFont.GetStringWidth(shortString);
            int shortStringPixelWidth = 0;
            int length = toShorten.Length;
            int counter = 0;
            int wordEnd = length / 2;
            int wordStart = wordEnd + 1;

            // For 10 characters the gap starts between indices 5 and 6. The first pass removes 5-6
            // and the second 4-6, widening right then left in turn.
            do
            {
                counter++;
                if (counter % 2 == 0)
                    wordEnd--;
                else
                    wordStart++;

                // If the gap runs off either end the loop stops, leaving the last built string, or
                // the original, even if it is still too wide.
                if (wordEnd < 0 || wordStart >= length)
                {
                    break;
                }

                shortString = toShorten.Substring(0, wordEnd) + "..." + toShorten.Substring(wordStart);
                shortStringPixelWidth = mFont.GetStringWidth(shortString);
            }
            while (shortStringPixelWidth > desiredPixelWidth);

            return shortString;
        }

        public virtual void Draw()
        {
            mBackgroundBox.Draw(mDimensions, Color.Gray);

            string titleToDisplay = mTitle;
            if (titleToDisplay != null)
            {
                int titleWidth = mFont.GetStringWidth(titleToDisplay);
                if (titleWidth > mDimensions.Width - 8)
                {
                    titleToDisplay = ShortenString(mDimensions.Width - 8, titleToDisplay);
                }
                mFont.PrintString(titleToDisplay, mDimensions.X + mDimensions.Width / 2 -
                                    mFont.GetStringWidth(titleToDisplay) / 2, mDimensions.Y + 2, Color.White, true);
            }

            int topPixel = mDimensions.Y + mHeaderSize;
            int pixel = topPixel;

            // pixel advances only for non-null rows, and since nulls only trail the list, row i
            // still lands where Update's hit box expects it.
            for (int i = 0; i < mDisplayList.Length; i++)
            {
                if (mDisplayList[i] != null)
                {
                    if (mHighlight == i)
                    {
                        Rectangle highlightRect = new Rectangle();
                        highlightRect.X = mDimensions.X + 4;
                        highlightRect.Y = mDimensions.Y + mHeaderSize + mListSpacing * i;
                        highlightRect.Height = mFont.LineHeight;
                        highlightRect.Width = mFont.GetStringWidth(mDisplayList[i]);
                        mBackgroundBox.Draw(highlightRect, Color.LightGray);
                        mFont.PrintString(mDisplayList[i], mDimensions.X + 4, pixel, mDisplayListColors[i], true);
                    }
                    else
                    {
                        mFont.PrintString(mDisplayList[i], mDimensions.X + 4, pixel, mDisplayListColors[i]);
                    }
                    
                    pixel += mListSpacing;
                }
            }

            mScrollBarY.Draw(Color.White);
        }
    }
}
