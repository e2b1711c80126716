using System;
using System.Drawing;
using Jalromex.Animationery;
using Jalromex.Debugging;
using Jalromex.Input;
using Jalromex.UI;
using FileDialog = Jalromex.UI.Legacy.FileDialog;
using SdlDotNet.Input;

namespace Jalromex.Editors
{
    /// <summary>
    /// Shows one animation file enlarged and edits it: playback, frame stepping, looping, frame
    /// insertion and deletion, and the current frame's source rectangle, handle, duration and
    /// first utility rectangle. Files are picked with the legacy file dialog and saved back to
    /// the file they came from. Draws straight to the screen, with no UI manager.
    /// </summary>
    public class AnimationEditor
    {
        private static readonly string[] mFieldNames = { "x", "y", "w", "h", "handle x", "handle y", "dur", "rect0 x", "rect0 y", "rect0 w", "rect0 h" };
        // The frame is drawn this many times its size, with its handle on mOrigin.
        private static readonly int mScale = 4;
        private static readonly Point mOrigin = new Point(320, 330);

        private KeyboardStateRecorder mKeys = new KeyboardStateRecorder();
        private Animation mAnimation = null;
        private string mFileName = null;
        private FileDialog mFileDialog = null;
        private GraphicBox mBox = null;
        private int mField = 0;
        private int mLastTick = 0;

        public AnimationEditor()
        {
        }

        /// <summary>
        /// Needs the GL window and DebugText's font; opens the file dialog on the animations
        /// folder.
        /// </summary>
        public void LoadResources()
        {
            mBox = new GraphicBox("resources/bitmaps/ui/barwindow.png", 16);
            OpenFileDialog();
        }

        private void OpenFileDialog()
        {
            mFileDialog = new FileDialog("resources/animations", "*.xml", mBox, DebugText.Font,
                new Rectangle(170, 40, 300, 320), "resources/bitmaps/ui/scrollbar.png");
        }

        public void Update()
        {
            mKeys.Update();
            int now = Environment.TickCount;
            int elapsed = Math.Min(now - mLastTick, 100);
            mLastTick = now;

            // O opens the dialog, or closes it again when there is an animation to go back to.
            if (mFileDialog != null)
            {
                mFileDialog.Update();
                if (mFileDialog.Finished)
                {
                    Load(mFileDialog.Result);
                }
                else if (mKeys.KeyJustPressed(Key.O) && mAnimation != null)
                {
                    mFileDialog = null;
                }
                return;
            }
            if (mKeys.KeyJustPressed(Key.O))
            {
                OpenFileDialog();
                return;
            }

            if (mKeys.KeyJustPressed(Key.Space))
            {
                if (mAnimation.Playback == Animation.PlaybackType.Forwards)
                {
                    mAnimation.Playback = Animation.PlaybackType.Paused;
                }
                else
                {
                    // A finished one-shot animation plays again from its first frame.
                    if (mAnimation.IsFinished()) mAnimation.Reset();
                    mAnimation.Playback = Animation.PlaybackType.Forwards;
                }
            }
            if (mKeys.KeyJustPressed(Key.LeftArrow)) mAnimation.PrevFrame(true);
            if (mKeys.KeyJustPressed(Key.RightArrow)) mAnimation.NextFrame(true);
            if (mKeys.KeyJustPressed(Key.L)) mAnimation.SetLooping(!mAnimation.IsLooping());
            if (mKeys.KeyJustPressed(Key.Insert))
            {
                Frame copy = new Frame();
                copy.CopyFrom(mAnimation.GetCurrentFrame());
                mAnimation.InsertFrameBefore(mAnimation.CurrentFrame + 1, copy);
            }
            if (mKeys.KeyJustPressed(Key.Delete) && mAnimation.GetNumFrames() > 1)
            {
                mAnimation.DeleteFrame(mAnimation.CurrentFrame);
            }

            // Tab picks a value of the current frame, Up and Down change it (by 10 with Shift).
            if (mKeys.KeyJustPressed(Key.Tab)) mField = (mField + 1) % mFieldNames.Length;
            int step = (mKeys.KeyHeld(Key.LeftShift) || mKeys.KeyHeld(Key.RightShift)) ? 10 : 1;
            if (mKeys.KeyJustPressed(Key.UpArrow)) ChangeField(mAnimation.GetCurrentFrame(), step);
            if (mKeys.KeyJustPressed(Key.DownArrow)) ChangeField(mAnimation.GetCurrentFrame(), -step);

            if (mKeys.KeyJustPressed(Key.F2)) mAnimation.Save(mFileName);

            mAnimation.DevUpdate();
            mAnimation.Update(elapsed);
        }

        private void Load(string fileName)
        {
            mAnimation = new Animation();
            mAnimation.Load(fileName);
            mAnimation.Reset();
            mAnimation.Playback = Animation.PlaybackType.Forwards;
            mFileName = fileName;
            mFileDialog = null;
        }

        private static int[] FieldValues(Frame frame)
        {
            return new int[] { frame.frame.X, frame.frame.Y, frame.frame.Width, frame.frame.Height,
                frame.handle.X, frame.handle.Y, frame.duration,
                frame.rects[0].X, frame.rects[0].Y, frame.rects[0].Width, frame.rects[0].Height };
        }

        private void ChangeField(Frame frame, int delta)
        {
            switch (mField)
            {
                case 0: frame.frame.X += delta; break;
                case 1: frame.frame.Y += delta; break;
                case 2: frame.frame.Width += delta; break;
                case 3: frame.frame.Height += delta; break;
                case 4: frame.handle.X += delta; break;
                case 5: frame.handle.Y += delta; break;
                case 6: frame.duration += delta; break;
                case 7: frame.rects[0].X += delta; break;
                case 8: frame.rects[0].Y += delta; break;
                case 9: frame.rects[0].Width += delta; break;
                case 10: frame.rects[0].Height += delta; break;
            }
        }

        public void Draw()
        {
            if (mFileDialog != null)
            {
                mFileDialog.Draw();
                return;
            }

            Frame frame = mAnimation.GetCurrentFrame();
            mAnimation.DrawScaled(mOrigin.X, mOrigin.Y, mAnimation.CurrentFrame, mScale, false, Color.White);

            // The frame's bounds in grey, its handle in yellow and rects[0] in red, which is
            // relative to the handle like the game's hit boxes.
            VectorRenderer.DrawRect(new Rectangle(mOrigin.X + frame.handle.X * mScale, mOrigin.Y + (frame.handle.Y - frame.frame.Height) * mScale,
                frame.frame.Width * mScale, frame.frame.Height * mScale), Color.Gray);
            VectorRenderer.DrawRect(new Rectangle(mOrigin.X - 3, mOrigin.Y - 3, 6, 6), Color.Yellow);
            Rectangle rect = frame.rects[0];
            VectorRenderer.DrawRect(new Rectangle(mOrigin.X + rect.X * mScale, mOrigin.Y + rect.Y * mScale,
                rect.Width * mScale, rect.Height * mScale), Color.Red);

            DebugText.DrawString(string.Format("{0}  texture {1}", mFileName, mAnimation.GetTextureName()), new Point(4, 4), Color.White);
            DebugText.DrawString(string.Format("frame {0} of {1}  {2} ms  {3}  {4}", mAnimation.CurrentFrame + 1, mAnimation.GetNumFrames(),
                frame.duration, mAnimation.IsLooping() ? "looping" : "not looping",
                mAnimation.Playback == Animation.PlaybackType.Forwards ? "playing" : "paused"), new Point(4, 16), Color.White);

            string values = "";
            int[] fieldValues = FieldValues(frame);
            for (int i = 0; i < mFieldNames.Length; i++)
            {
                values += string.Format(i == mField ? "[{0} {1}] " : "{0} {1} ", mFieldNames[i], fieldValues[i]);
            }
            DebugText.DrawString(values, new Point(4, 28), Color.Yellow);
            DebugText.DrawString("[O]pen  [F2] save  [Space] play/pause  [Left/Right] frame  [L]oop  [Ins]ert copy  [Del]ete", new Point(4, 452), Color.White);
            DebugText.DrawString("[Tab] value  [Up/Down] change it (Shift: 10)  [F1] game", new Point(4, 464), Color.White);
        }
    }
}
