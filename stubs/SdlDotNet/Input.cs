// Stand-in for SdlDotNet.Input (SdlDotNet is served by no registry here): keyboard and mouse
// state, written from what the game and the engine call. SDL 1.2 does the work through Debian's
// Tao.Sdl; the states follow the events that Events.Run pumps.
using System.Drawing;
using Tao.Sdl;

namespace SdlDotNet.Input
{
    /// <summary>
    /// SDL 1.2 key codes: printable keys are their lower-case ASCII code.
    /// </summary>
    public enum Key
    {
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        C = 99, E = 101, G = 103, H = 104, I = 105, L = 108, O = 111, S = 115, T = 116, U = 117,
        W = 119, X = 120, Y = 121, Z = 122, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, F1 = 282, F2 = 283, RightShift = 303, LeftShift = 304
    }

    public class KeyboardState
    {
        byte[] mKeys = new byte[0];

        public KeyboardState(bool update)
        {
            if (update) Update();
        }

        public void Update()
        {
            int count;
            mKeys = Sdl.SDL_GetKeyState(out count);
        }

        public bool this[Key key]
        {
            get { return (int)key < mKeys.Length && mKeys[(int)key] != 0; }
        }
    }

    public static class Keyboard
    {
        /// <summary>
        /// The character a printable key types, unshifted; for other keys, SDL's name of the key.
        /// </summary>
        public static string KeyboardCharacter(Key key)
        {
            if ((int)key >= 32 && (int)key < 127) return ((char)key).ToString();
            return Sdl.SDL_GetKeyName((int)key);
        }
    }

    public enum MouseButton
    {
        PrimaryButton = 1, MiddleButton = 2, SecondaryButton = 3
    }

    public static class Mouse
    {
        public static Point MousePosition
        {
            get
            {
                int x, y;
                Sdl.SDL_GetMouseState(out x, out y);
                return new Point(x, y);
            }
        }

        /// <summary>
        /// Moves the pointer by the given amount.
        /// </summary>
        public static Point MousePositionChange
        {
            set
            {
                Point position = MousePosition;
                Sdl.SDL_WarpMouse((short)(position.X + value.X), (short)(position.Y + value.Y));
            }
        }

        public static bool IsButtonPressed(MouseButton button)
        {
            int x, y;
            return (Sdl.SDL_GetMouseState(out x, out y) & (1 << ((int)button - 1))) != 0;
        }
    }
}
