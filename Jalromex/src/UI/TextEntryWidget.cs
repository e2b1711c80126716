/*
 * A text box widget that appends typed characters while it is unfinished and draws the text inside
 * the pressed-button image. The constructor turns the three flags into a list of allowed character
 * codes. HandleInput compares each just-pressed key's integer value with that list, handles
 * backspace and delete, and marks the entry finished on Return. Once finished, further typing is
 * ignored until Reset clears both the text and the flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace Jalromex.UI
{
    public class TextEntryWidget : Widget
    {

        /// <summary>
        /// Null means nothing has been typed. Draw passes it straight to PrintString, which draws
        /// nothing for null.
        /// </summary>
        private string mText;

        bool mAllowNumbers, mAllowLetters, mAllowOther;

        bool mFinished = false;

        /// <summary>
        /// Character codes of every allowed character, compared against Key values in HandleInput.
        /// </summary>
        List<int> mValidChars = new List<int>();

        public TextEntryWidget(UI ui, Rectangle localRect, WidgetInitData data, bool allowChars, bool allowNumbers, bool allowOther)
            : base(ui, localRect, data)
        {
            mText = null;
            mAllowOther = allowOther;
            mAllowLetters = allowChars;
            mAllowNumbers = allowNumbers;

            if (allowChars)
            {
                // Each character is stored as its numeric code. With all three flags off, the list
                // stays empty and no typing is accepted.
                char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
                int[] charArr = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    charArr[i] = chars[i];
                }

                mValidChars.AddRange(charArr);
            }
            if (allowNumbers)
            {
                char[] chars = "1234567890".ToCharArray();
                int[] charArr = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    charArr[i] = chars[i];
                }

                mValidChars.AddRange(charArr);
            }
            if (allowOther)
            {
                char[] chars = "_-[]{}.,()".ToCharArray();
                int[] charArr = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    charArr[i] = chars[i];
                }

                mValidChars.AddRange(charArr);
            }
        }

        #region Input

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {

            if (!mFinished)
            {
                if (keys.KeyJustPressed(Key.Delete) ||
                keys.KeyJustPressed(Key.Backspace))
                {
                    // Removes one character per press and does nothing on empty or null text. It
                    // runs before this frame's new characters are added.
                    if (mText != null && mText.Length > 0)
                        mText = mText.Remove(mText.Length - 1);
                }

                // Keys pressed in the same frame are appended in ascending key value. A held Shift
                // upper-cases the string returned for the key.
                for (int i = 0; i < 323; i++)
                {
                    if (keys.KeyJustPressed((Key)i) && mValidChars.Contains(i))
                    {
                        string s = Keyboard.KeyboardCharacter((Key)i);
                        if (keys.KeyHeld(Key.LeftShift) || keys.KeyHeld(Key.RightShift))
                        {
                            s = s.ToUpper();
                        }

                        if (mText == null)
                        {
                            mText = s;
                        }
                        else
                        {
                            mText += s;
                        }
                    }

                }
            }

            // Checked even after finishing, and base input handling runs either way.
            if (keys.KeyJustPressed(Key.Return))
                mFinished = true;

            return base.HandleInput(keys, mouse);
        }

        #endregion

        public bool Finished
        {
            get { return mFinished; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        public void Reset()
        {
            mText = null;
            mFinished = false;
        }

        #region Draw

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Manager.BaseButtonPressedImage.DrawInside(GetRelativeRect(location), Color.White);

            Point p = GetRelativePos(location);

            Manager.Font.PrintString(Text, p.X + Manager.BaseButtonPressedImage.Border, p.Y + Manager.BaseButtonPressedImage.Border, Color.White);

        }

        #endregion


    }
}
