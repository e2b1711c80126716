/*
 * A single-line text box driven by the keyboard recorder. The constructor builds a set of allowed
 * character codes from the three flags, Update appends, deletes or finishes each frame, and Draw
 * centres the title and text in a box. Text stays null until the first character, and once Return
 * is seen, typing is ignored until Reset. Result is writable, so callers can also place text into
 * the box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Jalromex.Drawing;
using Jalromex.Input;

using SdlDotNet.Input;

namespace Jalromex.UI.Legacy
{
    public class TextEntryDialog
    {
        string mTitle;
        string mText;
        bool mAllowNumbers;
        bool mAllowLetters;
        bool mAllowOther;
        bool mFinished = false;

        /// <summary>
        /// Allowed characters as integer codes; Update accepts a key only when its numeric Key
        /// value is one of them.
        /// </summary>
        List<int> mValidChars = new List<int>();

        public TextEntryDialog(string title, bool allowChars, bool allowNumbers, bool allowOther)
        {
            mTitle = title;
            mText = null;
            mAllowOther = allowOther;
            mAllowLetters = allowChars;
            mAllowNumbers = allowNumbers;

            char[] validCharList;
            int[] validCharConvertedList;

            // Letters, digits and the listed symbols are each added only when their flag is set,
            // so with all three off no key can type.
            if (allowChars)
            {
                validCharList = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
                validCharConvertedList = new int[validCharList.Length];
                for (int i = 0; i < validCharList.Length; i++)
                {
                    validCharConvertedList[i] = validCharList[i];
                }

                mValidChars.AddRange(validCharConvertedList);
            }

            if (allowNumbers)
            {
                validCharList = "1234567890".ToCharArray();
                validCharConvertedList = new int[validCharList.Length];
                for (int i = 0; i < validCharList.Length; i++)
                {
                    validCharConvertedList[i] = validCharList[i];
                }

                mValidChars.AddRange(validCharConvertedList);
            }

            if (allowOther)
            {
                validCharList = "_-[]{}.,()".ToCharArray();
                validCharConvertedList = new int[validCharList.Length];
                for (int i = 0; i < validCharList.Length; i++)
                {
                    validCharConvertedList[i] = validCharList[i];
                }

                mValidChars.AddRange(validCharConvertedList);
            }
        }

        public void Update(KeyboardStateRecorder controllers)
        {
            if (!mFinished)
            {
                // Backspace and Delete both remove the last character, and pressing both in one
                // frame removes just one.
                if(controllers.KeyJustPressed(Key.Delete) || controllers.KeyJustPressed(Key.Backspace))
                {
                    if (mText != null && mText.Length > 0)
                        mText = mText.Remove(mText.Length - 1);
                }

                // Every key index below the recorder's 323 is checked, so keys newly pressed in
                // the same frame are appended in ascending key order.
                for (int i = 0; i < 323; i++)
                {
                    if (controllers.KeyJustPressed((Key)i) && mValidChars.Contains(i))
                    {
                        string newChar = Keyboard.KeyboardCharacter((Key)i);
                        // Shift upper-cases whatever KeyboardCharacter returns for the key.
                        if (controllers.KeyHeld(Key.RightShift) || controllers.KeyHeld(Key.LeftShift))
                        {
                            newChar = newChar.ToUpper();
                        }

                        if (mText == null)
                        {
                            mText = newChar;
                        }
                        else
                        {
                            mText += newChar;
                        }
                    }
                }
            }

            // Return is checked after typing, so a frame's characters still land before the dialog
            // finishes.
            if(controllers.KeyJustPressed(Key.Return))
                mFinished = true;
        }

        public void Draw(GraphicBox box, BitmapFont font, Rectangle centreRect)
        {
            Draw(box, font, centreRect, Color.White);
        }

        public void Draw(GraphicBox box, BitmapFont font, Rectangle centreRect, Color color)
        {
            box.Draw(centreRect, color);

            // The title is centred along the top, and the text, if any, is centred horizontally at
            // the box's vertical middle, both offset 1 px.
            font.PrintString(mTitle, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mTitle) / 2 + 1, centreRect.Y + 1, Color.White, true);

            if (mText != null)
            {
                font.PrintString(mText, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mText) / 2 + 1, centreRect.Y + centreRect.Height / 2 + 1, Color.White, true);
            }
        }

        public bool Finished { get { return mFinished; } }
        public string Result { get { return mText; } set { mText = value; } }
        public string Title { get { return mTitle; } set { mTitle = value; } }

        public void Reset()
        {
            mText = null;
            mFinished = false;
        }
    }
}
