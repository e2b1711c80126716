using System;
using System.Collections.Generic;


namespace Jalromex.AI
{
    /// <summary>
    /// One weighted entry on a roulette wheel; a slice built with no arguments has zero weight and
    /// the blank name.
    /// </summary>
    public class RouletteSlice
    {
        public RouletteSlice()
        {
            mWeight = 0;
            mName = mBlankName;
        }

        public RouletteSlice( float weight, string name )
        {
            mWeight = weight;
            mName = name;
        }

        public float GetWeight()
        {
            return mWeight;
        }

        public string GetName()
        {
            return mName;
        }

        // Member vars
        private float mWeight;
        private string mName;
        /// <summary>
        /// Returned by Spin when nothing is chosen, so a real slice with this name cannot be told
        /// apart from no result.
        /// </summary>
        static public string mBlankName = "<Blank>";
    }


    /// <summary>
    /// Roulette wheel selection
    /// </summary>
    public class RouletteWheel
    {
        // Make sure members are initialised when the wheel is made
        public RouletteWheel()
        {
            Init();
        }


        // Public interface allowing creation and spinning of a weighted wheel

        public int NumSlices()
        {
            // Accessor - returns the number of entries in the wheel
            return mSlices.Count;
        }


        /// <summary>
        /// Defaults to a weight of 1, so wheels built only with this overload pick every slice with
        /// equal chance.
        /// </summary>
        public void AddSlice( string name )
        {
            // Create a new entry in the wheel
            AddSlice( name, 1 );
        }


        public void AddSlice( string name, float weight )
        {
            // Create a new entry in the wheel
            mSlices.Add(new RouletteSlice( weight, name) );
            // The total must stay equal to the sum of the slice weights, otherwise Spin's ball
            // falls outside the slices.
            mTotalCircumference += weight;
        }


        // Rotate the wheel to find out which slice has won
        public string Spin()
        {
            if ( mSlices.Count > 0 )
            {
                // Picks a point along the total weight; with weights 1, 2 and 1 the total is 4, a
                // ball of 2.5 gets past the first slice (1.5 left) and lands in the second.
                double ball = mRandom.NextDouble() * mTotalCircumference;

                foreach (RouletteSlice slice in mSlices)
                {
                    ball -= slice.GetWeight();
                    if ( ball <= 0 )
                    {
                        return slice.GetName();
                    }
                }

                // Reached only if the ball is left over after every slice, for example when all
                // weights are zero or negative.
                return RouletteSlice.mBlankName;
            }
            else
            {
                return RouletteSlice.mBlankName;
            }
        }

        public string GetSlice( int index )
        {
            return mSlices[ index ].GetName();
        }

        public void Init()
        {
            mTotalCircumference = 0.0f;
            mSlices.Clear();
        }

        // Member vars
        public static Random mRandom = new Random();
        private float mTotalCircumference;
        private List<RouletteSlice> mSlices = new List<RouletteSlice>();
    }
}
