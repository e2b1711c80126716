/*
 * Loads a bitmap font from an XML descriptor and draws strings with it glyph by glyph, using one
 * blitter per texture page. The constructor walks the descriptor's elements in a fixed order,
 * storing metrics in mInfo and mCommon, a blitter per page in mPages, and each glyph in mChars
 * keyed by its character code. Printing and measuring scan the text for brace codes such as
 * {cff8000}, {j2} and {/}, which EvaluateFormattingCode applies to the shared mFormattingInfo. The
 * box overload of PrintString wraps text word by word and calls the single-line overload for each
 * word and each space, setting mKeepFormatting first so that codes stay in effect across those
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Graphics;
using System.Xml;
using System.IO;
using Tao.OpenGl;

namespace Jalromex.Drawing
{
    public class BitmapFont
    {

        /// <summary>
        /// Filled by ParseInfo. mSize also serves as the advance for a space when the font has no
        /// glyph for it.
        /// </summary>
        FontInfo mInfo;
        /// <summary>
        /// Filled by ParseCommon; only mLineHeight is read while printing.
        /// </summary>
        Common mCommon;

        public int LineHeight
        {
            get { return mCommon.mLineHeight; }
        }

        #region SubStructures

        /// <summary>
        /// Per-print formatting state changed by inline codes; PrintString resets it at the start
        /// of every call, so codes never carry over between calls. The box overload resets it once
        /// and keeps it from word to word.
        /// </summary>
        public class FormattingInfo
        {
            int mJitterAmount = 0;
            bool mJitterMoving = false;

            /// <summary>
            /// Replaced by SetJitter and SeedJitter, so jitter offsets come from whichever
            /// generator was set last.
            /// </summary>
            internal Random mRandom = new Random();

            Color mColour = new Color();

            #region Init

            public FormattingInfo()
            {
                Reset();
            }

            public void Reset()
            {
                ResetJitter();
                ResetColour();
            }

            internal void ResetColour()
            {
                // Opaque white. PrintString sets the caller's colour right after Reset, so white
                // shows only after a {/} code.
                mColour = Color.FromArgb(255, 255, 255, 255);
            }

            internal void SetColour(Color colour)
            {
                mColour = colour;
            }

            internal Color GetColour()
            {
                return mColour;
            }

            #endregion

            #region Jitter

            internal void ResetJitter()
            {
                mJitterAmount = 0;
                mJitterMoving = false;
            }

            internal int GetJitterRange() { return mJitterAmount; }

            internal bool IsJitterMoving() { return mJitterMoving; }

            internal void SetJitter(int jitterAmount, bool moving)
            {
                mJitterAmount = jitterAmount;
                mJitterMoving = moving;

                // A fresh unseeded generator, so moving jitter ({J}) gives new offsets on every
                // print. EvaluateFormattingCode reseeds it for still jitter ({j}).
                mRandom = new Random();
            }

            internal void SeedJitter(int seed)
            {
                mRandom = new Random(seed);
            }

            internal int GetJitter()
            {
                // Offsets lie in [-range, range - 1]. For example, range 3 gives Next(6) of 0 to
                // 5, minus 3, so -3 to 2.
                return mRandom.Next(GetJitterRange() * 2) - GetJitterRange();
            }

            #endregion


        }


        /// <summary>
        /// One glyph: its source rectangle on a page texture, the offset from the pen position at
        /// which it is drawn, how far the pen moves afterwards, and the index of its page in
        /// mPages.
        /// </summary>
        struct Char
        {
            public int mID;
            public int mX;
            public int mY;
            public int mWidth;
            public int mHeight;
            public int mXoffset;
            public int mYoffset;
            public int mXadvance;
            public int mPageIndex;

            public int mChnl;
        }

        struct Common
        {
            public int mLineHeight;
            public int mBase;
            public int mScaleW;
            public int mScaleH;
            public int Pages;
            public int Packed;
        }

        internal struct FontInfo
        {
            public string mFace;
            public int mSize;
            public bool mBold;
            public bool mItalic;
            public string mCharset;
            public bool mUnicode;
            public int mStretchH;
            public bool mSmooth;
            public bool mAntiAliased;
            public Rectangle mPadding;
            public Point mSpacing;


        }

        /// <summary>
        /// One texture page. mID is read from the file, but glyphs find their page by its position
        /// in mPages.
        /// </summary>
        struct Page
        {
            public int mID;
            public string mFile;
            public Blitter mBlitter;
        }

        #endregion

        #region Init and Parsing

        List<Page> mPages = new List<Page>();
        /// <summary>
        /// Keyed by the numeric character code from the id attribute. Lookups pass a char, which
        /// converts to that code.
        /// </summary>
        Dictionary<int, Char> mChars = new Dictionary<int, Char>();
        FormattingInfo mFormattingInfo = new FormattingInfo();
        /// <summary>
        /// A one-shot flag. The box printer sets it before each inner PrintString call and that
        /// call clears it again, so only the next call keeps the current formatting.
        /// </summary>
        bool mKeepFormatting = false;


        /// <summary>
        /// Filename is relative to Program.DataPath and is joined to it by plain concatenation.
        /// Page image names are in turn taken relative to Filename's folder.
        /// </summary>
        public BitmapFont(string Filename)
        {
            //get the directory of the source to allow relative append later
            string dir = Path.GetDirectoryName(Filename);

            //load the doc and parse the stuff into our structures. file is found in Data directory
            XmlDocument doc = new XmlDocument();
            doc.Load(Program.DataPath + Filename);

            // The file must start with an XML declaration followed directly by the root element,
            // whose children come in the order info, common, pages, chars. Any other layout makes
            // these casts or the parses below throw.
            XmlDeclaration xmldecl;
            xmldecl = (XmlDeclaration)doc.FirstChild;
            XmlNode root = xmldecl.NextSibling;
            XmlElement element = (XmlElement)root.FirstChild;

            //<info/>
            ParseInfo(element);
            //<common/>
            XmlElement el = (XmlElement)element.NextSibling;
            ParseCommon(el);
            //<pages/>
            XmlNode pageNodes = el.NextSibling;
            ParsePages(dir, pageNodes);
            //<chars>
            XmlNode charNodes = pageNodes.NextSibling;
            ParseChars(charNodes);
        }

        /// <summary>
        /// Every child must be a char element with all ten numeric attributes. A missing attribute
        /// yields an empty string that int.Parse rejects, and a repeated id makes Add throw.
        /// </summary>
        private void ParseChars(XmlNode CharsNode)
        {
            //get all the children of this node
            XmlNodeList charNodes = CharsNode.ChildNodes;
            foreach (XmlNode node in charNodes)
            {
                //each is a char element
                XmlElement element = (XmlElement)node;
                Char c;

                //copy all the attributes into the struct
                c.mID = int.Parse(element.GetAttribute("id"));
                c.mX = int.Parse(element.GetAttribute("x"));
                c.mY = int.Parse(element.GetAttribute("y"));
                c.mWidth = int.Parse(element.GetAttribute("width"));
                c.mHeight = int.Parse(element.GetAttribute("height"));
                c.mXoffset = int.Parse(element.GetAttribute("xoffset"));
                c.mYoffset = int.Parse(element.GetAttribute("yoffset"));
                c.mXadvance = int.Parse(element.GetAttribute("xadvance"));
                c.mPageIndex = int.Parse(element.GetAttribute("page"));

                c.mChnl = int.Parse(element.GetAttribute("chnl"));

                mChars.Add(c.mID, c);
            }

        }

        private void ParsePages(string path, XmlNode PagesNode)
        {
            XmlNodeList PageNodes = PagesNode.ChildNodes;
            foreach (XmlNode node in PageNodes)
            {
                XmlElement pageElement = (XmlElement)node;
                Page page = new Page();
                page.mFile = pageElement.GetAttribute("file");
                page.mID = int.Parse(pageElement.GetAttribute("id"));
                // Each page gets its own blitter, loaded from the page file next to the
                // descriptor.
                page.mBlitter = new Blitter(Program.DataPath + Path.Combine(path, page.mFile), 256);
                mPages.Add(page);
            }

        }

        private void ParseCommon(XmlElement CommonElement)
        {
            mCommon.mLineHeight = int.Parse(CommonElement.GetAttribute("lineHeight"));
            mCommon.mBase = int.Parse(CommonElement.GetAttribute("base"));
            mCommon.mScaleW = int.Parse(CommonElement.GetAttribute("scaleW"));
            mCommon.mScaleH = int.Parse(CommonElement.GetAttribute("scaleH"));
            mCommon.Pages = int.Parse(CommonElement.GetAttribute("pages"));
            mCommon.Packed = int.Parse(CommonElement.GetAttribute("packed"));
        }

        private void ParseInfo(XmlElement InfoElement)
        {
            mInfo.mFace = InfoElement.GetAttribute("face");
            mInfo.mSize = int.Parse(InfoElement.GetAttribute("size"));
            mInfo.mBold = int.Parse(InfoElement.GetAttribute("bold")) == 1;
            mInfo.mItalic = int.Parse(InfoElement.GetAttribute("italic")) == 1;
            mInfo.mCharset = InfoElement.GetAttribute("charset");
            mInfo.mUnicode = int.Parse(InfoElement.GetAttribute("unicode")) == 1;
            mInfo.mStretchH = int.Parse(InfoElement.GetAttribute("stretchH"));
            mInfo.mSmooth = int.Parse(InfoElement.GetAttribute("smooth")) == 1;
            mInfo.mAntiAliased = int.Parse(InfoElement.GetAttribute("aa")) == 1;

            // padding holds four comma-separated integers taken in Rectangle order, so 1,2,3,4
            // becomes X 1, Y 2, Width 3, Height 4. spacing holds two, for X and Y.
            string padding = InfoElement.GetAttribute("padding");
            string[] array = padding.Split(',');
            mInfo.mPadding = new Rectangle(int.Parse(array[0]),
                int.Parse(array[1]), int.Parse(array[2]), int.Parse(array[3]));

            string spacing = InfoElement.GetAttribute("spacing");
            array = spacing.Split(',');
            mInfo.mSpacing = new Point(int.Parse(array[0]), int.Parse(array[1]));
        }

        #endregion

        #region Font Formatting

        /// <summary>
        /// Used by ReadInt and ReadColour to cut a code's argument at the closing brace.
        /// </summary>
        static string delimStr = "}";
        static char[] delimiter = delimStr.ToCharArray();

        /// <summary>
        /// Returns the characters that would be drawn. Codes and newlines are dropped, as is any
        /// character missing from the font, including a space when the font has no space glyph. For
        /// example, "{cff0000}Hi" gives "Hi". Evaluating codes also changes mFormattingInfo.
        /// </summary>
        public string Deformat(string text)
        {
            string retStr = "";

            for (int i = 0; i < text.Length; i++)
            {
                char charCode = text[i];
                if (charCode == '{')
                {
                    i++;
                    // EvaluateFormattingCode returns the index of the closing brace, and the
                    // loop's own increment then steps past it.
                    i = EvaluateFormattingCode(text, i);
                }
                else if (charCode == '\n')
                    continue;
                else if (mChars.ContainsKey(charCode))
                    retStr += charCode;

            }

            return retStr;
        }
        #endregion

        #region String Printing

        #region Printing

        public Point PrintString(string text, int x, int y, Color color)
        {
            return PrintString(text, x, y, color, false, 1f);
        }

        public Point PrintString(string text, int x, int y, Color color, float zoom)
        {
            return PrintString(text, x, y, color, false, zoom);
        }

        public Point PrintString(string text, int x, int y, Color color, bool dropShadow)
        {
            return PrintString(text, x, y, color, dropShadow, 1f);
        }

        /// <summary>
        /// Draws text with its top-left pen at x, y. It returns the width of the last line drawn
        /// and the height added by newlines. Null or empty text draws nothing and returns (0, 0)
        /// without touching the formatting state or mKeepFormatting.
        /// </summary>
        public Point PrintString(string text, int x, int y, Color color, bool dropShadow, float zoom)
        {
            if (text == null || text == "")
                return new Point(0, 0);

            int jx, jy;

            Rectangle rect = new Rectangle();

            int x1 = x;
            int y1 = y;
            // -1 means no glyph has been drawn yet, so no blitter needs flushing.
            int pageIndex = -1;
            int newPage = -1;

            float xPos = x;

            // Unless the box printer asked to keep it, formatting restarts from the caller's
            // colour with no jitter.
            if (!mKeepFormatting)
            {
                mFormattingInfo.Reset();

                mFormattingInfo.SetColour(color);
            }
            mKeepFormatting = false;

            for (int i = 0; i < text.Length; i++)
            {
                char charCode = text[i];
                //the first one is a special case, it doesn't print anything, but handles the rest of
                //the string inside the braces. Make sure it is skipped and used as a flag
                if (charCode == '{')
                {
                    i++; //skip the brace
                    i = EvaluateFormattingCode(text, i);
                }
                //this also should be a special case...it is just a straight newline
                else if (charCode == '\n')
                {
                    // A newline returns to the starting x and moves down by the zoomed line
                    // height. For example, LineHeight 20 at zoom 1.5 adds 30.
                    xPos = x1;
                    y += (int)(LineHeight * zoom);
                }
                else
                {
                    Char ch;
                    if (mChars.TryGetValue(charCode, out ch))
                    {
                        Rectangle srcRect = new Rectangle(ch.mX, ch.mY, ch.mWidth, ch.mHeight);

                        jx = ch.mXoffset;
                        jy = ch.mYoffset;

                        // Jitter moves only where the glyph is drawn. The pen still advances by
                        // mXadvance, so jitter never shifts later characters.
                        if (mFormattingInfo.GetJitterRange() > 0)
                        {
                            jx += mFormattingInfo.GetJitter();
                            jy += mFormattingInfo.GetJitter();
                        }

                        newPage = ch.mPageIndex;

                        // Each page's blitter is flushed when drawing moves to another page and
                        // again after the loop, so every page used in this call is flushed before
                        // it returns.
                        if (pageIndex != newPage && pageIndex != -1)
                        {
                            mPages[pageIndex].mBlitter.Flush();
                        }

                        if (dropShadow)
                        {
                            // The shadow is the same glyph in black with the caller's alpha. It is
                            // shifted one zoom unit right and down (2 pixels at zoom 2) and drawn
                            // before the glyph itself.
                            rect.X = (int)(xPos + jx * zoom + (zoom));
                            rect.Y = y + (int)(jy * zoom) + (int)zoom;
                            rect.Width = (int)(ch.mWidth * zoom);
                            rect.Height = (int)(ch.mHeight * zoom);

                            mPages[newPage].mBlitter.Draw(srcRect, rect,
                              Color.FromArgb(color.A, Color.Black), 1f, false, false, 0);
                        }

                        rect.X = (int)(xPos + jx * zoom);
                        rect.Y = y + (int)(jy * zoom);
                        rect.Width = (int)(ch.mWidth * zoom);
                        rect.Height = (int)(ch.mHeight * zoom);

                        // Colour codes set only red, green and blue here; alpha always comes from
                        // the color argument.
                        mPages[newPage].mBlitter.Draw(srcRect, rect,
                            Color.FromArgb(color.A, mFormattingInfo.GetColour()), 1f, false, false, 0);

                        pageIndex = newPage;

                        // The pen is kept as a float and only the target rectangle is truncated,
                        // so fractional advances add up. For example, an advance of 7 at zoom 1.5
                        // moves the pen 10.5 per glyph.
                        xPos += ch.mXadvance * zoom;
                    }
                    else
                    {
                        if (charCode == ' ')
                        {
                            // A space without its own glyph advances by the font's size; any other
                            // missing character throws.
                            xPos += (mInfo.mSize * zoom);
                        }
                        else
                        {
                            throw new Exception("Character not found in font");
                        }
                    }
                }

            }
            // The returned X is measured from x. Since newlines reset the pen to x, it is the
            // width of the last line only, and 0 when the text ends with a newline. Y is the total
            // distance moved down by newlines.
            if (newPage != -1)
                mPages[newPage].mBlitter.Flush();

            //returns the total width of string printed
            return new Point((int)(xPos - x), y - y1);
        }

        #endregion

        #region String Box Printing

        public Point PrintString(string text, Rectangle box, Point offset, Color color)
        {
            return PrintString(text, box, offset, color, false, 1f);
        }

        public Point PrintString(string text, Rectangle box, Point offset, Color color, bool dropShadow)
        {
            return PrintString(text, box, offset, color, dropShadow, 1f);
        }

        public Point PrintString(string text, Rectangle box, Point offset, Color color, float zoom)
        {
            return PrintString(text, box, offset, color, false, zoom);
        }

        /// <summary>
        /// Wraps text into the box, starting at the box corner plus offset and splitting words on
        /// single spaces only, and returns how far the pen ended from that start. Text must not be
        /// null. Printing stops at the first word whose line would start below box.Bottom and drops
        /// the rest. A line that starts just inside the box may still extend below it.
        /// </summary>
        public Point PrintString(string text, Rectangle box, Point offset, Color color, bool dropShadow, float zoom)
        {
            string currentWord = "";
            bool finished = false;
            int currentIndex = 0;
            int xPos = box.X + offset.X;
            int yPos = box.Y + offset.Y;

            // Formatting is reset once here and then carried through every word by
            // mKeepFormatting, so a {c...} code in one word colours the words after it.
            mFormattingInfo.Reset();
            mFormattingInfo.SetColour(color);

            while (!finished)
            {
                bool carriageReturn = false;

                currentWord = "";

                // Empty text, or text ending in a space, still runs the rest of this pass with an
                // empty word, which prints nothing. Two spaces in a row likewise give an empty
                // word, so each extra space still advances the pen.
                if (currentIndex >= text.Length)
                {
                    finished = true;
                }
                else while (text[currentIndex] != ' ')
                    {

                        currentWord += text[currentIndex];
                        currentIndex++;
                        if (currentIndex >= text.Length)
                        {
                            finished = true;
                            break;
                        }
                    }

                #region Check if word is on same line

                // The word's widest line is measured with codes skipped. If it would cross
                // box.Right, the word moves to the left edge of the next line. A word wider than
                // the box is still drawn there in full.
                if (xPos + GetStringWidthNoFormatting(currentWord, zoom) > box.Right)
                {
                    xPos = box.Left;
                    yPos += (int)(LineHeight * zoom);
                }

                #endregion

                //stop printing this poor guy if he's out of room
                if (yPos > box.Bottom)
                {
                    break;
                }

                mKeepFormatting = true;
                // After the inner call, the formatting it applied stays in mFormattingInfo for the
                // next word.
                Point ret = PrintString(currentWord, xPos, yPos, color, dropShadow, zoom);
                xPos += ret.X;
                // A word containing a newline moves down as many lines as the inner call did. Its
                // remainder is drawn from the word's own start, and the next word follows it; a
                // word that ends on the newline sends the next one to the box's left edge.
                if (ret.Y > 0)
                {
                    yPos += ret.Y;
                    carriageReturn = ret.X == 0;
                    if (carriageReturn)
                        xPos = box.Left;
                }

                // Steps past the space that ended the word.
                if (currentIndex < text.Length)
                    currentIndex++;

                // A space follows each word while the pen is still inside the box and the word did
                // not end on a newline. This includes the last word, so the returned width counts
                // that space.
                if (xPos < box.Right && !carriageReturn)
                {
                    mKeepFormatting = true;
                    ret = PrintString(" ", xPos, yPos, color, dropShadow, zoom);
                    xPos += ret.X;
                }
            }

            // Cleared because an inner call on an empty word returns early without clearing it.
            // The returned X runs from the start offset to the final pen, and Y is the distance
            // moved down.
            mKeepFormatting = false;
            //subtract the base x point from the original box to get the width, and base y position to get 
            //the total vertical height
            return new Point(xPos - box.X - offset.X, yPos - box.Y - offset.Y);
        }

        #endregion

        #region Size Calculation

        public int GetStringWidth(string text)
        {
            return GetStringWidth(text, 1f);
        }

        /// <summary>
        /// Sums advances only. Braces and newlines are not treated as codes, so they must exist as
        /// glyphs or the call throws. For example, three glyphs with advance 8 at zoom 1.5 give 36.
        /// The total is truncated once, at the end.
        /// </summary>
        public int GetStringWidth(string text, float zoom)
        {
            float width = 0;

            foreach (char charCode in text)
            {
                Char ch;
                if (mChars.TryGetValue(charCode, out ch))
                {
                    width += ch.mXadvance * zoom;
                }
                else
                {
                    if (charCode == ' ')
                    {
                        width += (mInfo.mSize * zoom);
                    }
                    else
                    {
                        throw new Exception("Character not found in font");
                    }
                }
            }

            return (int)width;
        }

        public int GetStringWidthNoFormatting(string text)
        {
            return GetStringWidthNoFormatting(text, 1f);
        }

        /// <summary>
        /// Measures the widest line, skipping codes and restarting at each newline. For example,
        /// "ab\ncde" with an advance of 10 per glyph gives 30. Characters missing from the font add
        /// nothing, including a space without a glyph. Evaluating codes here also updates
        /// mFormattingInfo.
        /// </summary>
        public int GetStringWidthNoFormatting(string text, float zoom)
        {
            float maxWidth = 0;
            float width = 0;

            for (int i = 0; i < text.Length; i++)
            {
                char charCode = text[i];
                //the first one is a special case, it doesn't print anything, but handles the rest of
                //the string inside the braces. Make sure it is skipped and used as a flag
                if (charCode == '{')
                {
                    i++;
                    i = EvaluateFormattingCode(text, i);
                }
                else if (charCode == '\n')
                    width = 0;
                else if (mChars.ContainsKey(charCode))
                {

                    Char ch;
                    if (mChars.TryGetValue(charCode, out ch))
                    {
                        width += ch.mXadvance * zoom;

                        if (maxWidth < width)
                            maxWidth = width;
                    }
                    else
                    {
                        if (charCode == ' ')
                        {
                            width += (mInfo.mSize * zoom);
                            if (maxWidth < width)
                                maxWidth = width;
                        }
                        else
                        {
                            throw new Exception("Character not found in font");
                        }
                    }
                }

            }


            return (int)maxWidth;
        }

        #endregion

        #region Private

        /// <summary>
        /// Called with the index just after an opening brace. It applies one code and, for a
        /// well-formed code, returns the index of its closing brace so the caller's loop increment
        /// steps past it. {/} resets, {jN} and {JN} set jitter N, and {crrggbb} sets a colour. A
        /// brace at the end of the text or an unknown letter throws.
        /// </summary>
        private int EvaluateFormattingCode(string text, int inputIndex)
        {
            if (inputIndex >= text.Length)
                throw new Exception("Badly formatted string");

            char code = text[inputIndex];

            switch (code)
            {
                #region Use default font settings
                case '/':
                    mFormattingInfo.Reset();
                    inputIndex++;
                    break;
                #endregion
                #region Set Jitter
                case 'J':
                case 'j':
                    inputIndex++;
                    int jitter;
                    inputIndex = ReadInt(text, inputIndex, out jitter);
                    // Upper-case J jitters anew on every print. Lower-case j seeds from the text's
                    // hash, so the same string gets the same offsets on each print within a run.
                    bool moving = (code == 'J');
                    mFormattingInfo.SetJitter(jitter, moving);
                    if (!moving)
                    {
                        mFormattingInfo.SeedJitter(text.GetHashCode() - code);
                    }
                    break;
                #endregion
                #region Set color
                case 'c':
                    inputIndex++;
                    Color colour;
                    inputIndex = ReadColour(text, inputIndex, out colour);
                    mFormattingInfo.SetColour(colour);
                    break;
                #endregion
                default:
                    throw new Exception("Unknown formatting code");
            }

            return inputIndex;
        }

        private int ReadInt(string text, int inputIndex, out int jitterAmount)
        {
            // Parses everything up to the first closing brace and returns the index of that brace.
            // For example, "12}" gives 12 and an index two past the start.
            string numHolder = text.Substring(inputIndex);
            string[] args = numHolder.Split(delimiter, 2);
            jitterAmount = int.Parse(args[0]);

            //left at the position of the delim so that the colour reader with leave at same place whether it is the default
            //font colour that's being represented or something else
            return inputIndex + args[0].Length;
        }

        private int ReadColour(string text, int inputIndex, out Color colour)
        {
            string colourHolder = text.Substring(inputIndex);
            string[] args = colourHolder.Split(delimiter, 2);
            string val = args[0];

            val = val.ToLower();

            // The first six characters are read as rrggbb in either letter case, so "FF8000" gives
            // 255, 128, 0. The index always moves by six, so the code must have exactly six digits
            // to land on its closing brace; fewer digits throw.
            int r = ConvertTo255(val[0], val[1]);
            int g = ConvertTo255(val[2], val[3]);
            int b = ConvertTo255(val[4], val[5]);

            colour = Color.FromArgb(255, r, g, b);
            return inputIndex + 6;
        }

        private int ConvertTo255(char sixteens, char ones)
        {
            // Converts two hex digits to 0-255. For example, 'f','f' gives 15 * 16 + 15 = 255.
            return HexToDec(sixteens) * 16 + HexToDec(ones);
        }

        private int HexToDec(char hexVal)
        {
            // Only 0-9 and lower-case a-f are accepted; ReadColour lowers the case first.
            if (hexVal >= '0' && hexVal <= '9')
            {
                return hexVal - '0';
            }

            if (hexVal >= 'a' && hexVal <= 'f')
            {
                return (hexVal - 'a') + 10;
            }

            throw new Exception("Bad characters int Hex number make it stop");
        }


        #endregion

        #endregion
    }

}
