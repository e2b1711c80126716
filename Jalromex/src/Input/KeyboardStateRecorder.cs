/*
 * Records the keyboard on each Update into one of two rows of 323 flags, alternating rows, so
 * queries can compare this frame with the last. KeyJustPressed is true only on the first Update
 * that sees a key down. Update must run once per frame before any query.
 */
using SdlDotNet.Input;

namespace Jalromex.Input
{
    public class KeyboardStateRecorder
    {
        //global storage of the current keyboard state
        private KeyboardState mCurrentKeyboardState = new KeyboardState(true);

        //storage of 2 last keyboard states
        private bool[,] mStates = new bool[2, 323];
        private int mCurrentState = 0;
        private int mPreviousState = 1;

        public KeyboardStateRecorder()
        {

        }

        public void Update()
        {
            mCurrentKeyboardState.Update();

            mCurrentState = (mCurrentState == 0) ? 1 : 0;
            mPreviousState = (mCurrentState == 0) ? 1 : 0;

            for (int i = 0; i < 323; i++)
            {
                mStates[mCurrentState, i] = mCurrentKeyboardState[(Key)i];
            }
        }

        public bool KeyHeld(Key key)
        {
            return mStates[mCurrentState, (int)key];
        }

        public bool KeyJustPressed(Key key)
        {
            return (mStates[mCurrentState, (int)key] && !mStates[mPreviousState, (int)key]);
        }
    }
}
