/*
 * Static helpers for the AI code: one shared random generator with range, vector and coin-flip
 * helpers, linear mapping with optional clamping, and conversions between the four-way Direction
 * enum and unit vectors or signs. Every random helper draws from the generator returned by Random,
 * so calling SeedRNG makes all later results repeatable. Y grows downward here, so UP maps to a
 * negative Y.
 */
using System;
using SdlDotNet.Core;
using SdlDotNet.Graphics;

namespace Jalromex.AI
{
    public static class Utils
    {
        #region Randomizing

        /// <summary>
        /// Indices 0 to 3 follow the Direction values UP, RIGHT, DOWN, LEFT. Indices 4 to 7 are
        /// diagonals with 0.7 on both axes, which gives a length of about 0.99.
        /// </summary>
        public static float[] directionTableX = { 0f, 1f, 0f, -1f, 0.7f, 0.7f, -0.7f, -0.7f };
        public static float[] directionTableY = { -1f, 0f, 1f, 0f, -0.7f, 0.7f, 0.7f, -0.7f };

        /// <summary>
        /// SeedRNG replaces this instance, so a reference taken before seeding keeps drawing from
        /// the old sequence.
        /// </summary>
        public static Random mRandom = new Random();
        public static Random Random
        {
            get { return Utils.mRandom; }
        }

        public static void SeedRNG(int seed)
        {
            mRandom = new Random(seed);
        }

        /// <summary>
        /// Values 0 to 3 double as indices into the direction tables. Every conversion below
        /// rejects NONE with an exception.
        /// </summary>
        public enum Direction { NONE = -1, UP = 00, RIGHT = 01, DOWN = 02, LEFT = 03 };

        public static float RandomInRange(float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max). For example, min 2, max
            // 5 and a draw of 0.5 give 3.5.
            float ret = (float)Random.NextDouble() * (max - min) + min;
            return ret;
        }

        public static Vector RandomVector2(float magnitude)
        {
            // Each component is drawn independently in [-1, 1) before scaling, so the length is
            // not fixed and can approach magnitude times 1.41.
            Vector ret = new Vector(Utils.RandomInRange(-1f, 1f), Utils.RandomInRange(-1f, 1f), 0f);
            ret *= magnitude;
            return ret;
        }

        public static Vector RandomVector3(float magnitude)
        {
            Vector ret = new Vector(Utils.RandomInRange(-1f, 1f), Utils.RandomInRange(-1f, 1f), Utils.RandomInRange(-1f, 1f));
            ret *= magnitude;
            return ret;
        }

        public static bool RandomBool()
        {
            return RandomBool(.5f);
        }

        public static bool RandomBool(float probabilityOfTrue)
        {
            // A probabilityOfTrue of 0.3 is true about 30% of the time. A value of 0 or less is
            // never true, and 1 or more always is.
            return (float)Random.NextDouble() < probabilityOfTrue;
        }

        #endregion

        #region Mapping

        public static float Lerp(float x, float x0, float x1, float y0, float y1, bool clampToRange)
        {
            // w is the fraction of the way from x0 to x1. For example, x 5 between 0 and 10 gives
            // 0.5, which maps y0 100 and y1 200 to 150. With clamping, x 15 gives w 1.5, which is
            // cut to 1 and yields 200. Equal x0 and x1 divide by zero, which gives infinity or NaN
            // rather than an exception.
            float w = (x - x0) / (x1 - x0);

            if (clampToRange)
            {
                Clamp(ref w, 0f, 1f);
            }

            //linearly interpolate
            float ret = y0 + (y1 - y0) * w;

            return ret;
        }

        /// <summary>
        /// Writes the clamped value back through ref and also returns it, so callers can use
        /// either.
        /// </summary>
        public static float Clamp(ref float value, float min, float max)
        {
            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }

            return value;
        }

        #endregion

        #region Direction Conversion

        /// <summary>
        /// Returns the same unit vectors as VectorFromDirection.
        /// </summary>
        internal static Vector DirectionAsVector(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return new Vector(0, 1, 0);
                case Direction.UP:
                    return new Vector(0, -1, 0);
                case Direction.LEFT:
                    return new Vector(-1, 0, 0);
                case Direction.RIGHT:
                    return new Vector(1, 0, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        public static Direction FlipDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return Direction.UP;
                case Direction.UP:
                    return Direction.DOWN;
                case Direction.LEFT:
                    return Direction.RIGHT;
                case Direction.RIGHT:
                    return Direction.LEFT;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        public static Direction RandomLeftRight()
        {
            // A draw of exactly 0.5 or less gives RIGHT.
            return Random.NextDouble() > .5 ? Direction.LEFT : Direction.RIGHT;
        }

        public static Direction VectorIsLeftOrRight(Vector vec)
        {
            // Zero X counts as RIGHT; in the same way, zero Y counts as DOWN in VectorIsUpOrDown.
            if (vec.X < 0)
            {
                return Direction.LEFT;
            }

            return Direction.RIGHT;

        }

        public static Direction VectorIsUpOrDown(Vector vec)
        {
            if (vec.Y < 0)
            {
                return Direction.UP;
            }
            return Direction.DOWN;
        }

        public static Vector VectorFromDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return new Vector(0, 1, 0);
                case Direction.UP:
                    return new Vector(0, -1, 0);
                case Direction.LEFT:
                    return new Vector(-1, 0, 0);
                case Direction.RIGHT:
                    return new Vector(1, 0, 0);
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        /// <summary>
        /// Vertical directions have no horizontal component and give 0.
        /// </summary>
        public static float DirectionAsHorizontalSign(Direction dir)
        {
            switch (dir)
            {
                case Direction.DOWN:
                    return 0;
                case Direction.UP:
                    return 0;
                case Direction.LEFT:
                    return -1;
                case Direction.RIGHT:
                    return 1;
                default:
                    throw new Exception("Bad supplied direction");
            }
        }

        #endregion
    }
}
