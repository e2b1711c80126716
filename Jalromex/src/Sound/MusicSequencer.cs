/*
 * Plays randomly picked music segments one after another. Update runs a countdown; once it has run
 * out and nothing is playing it picks a segment, starts it and restarts the countdown. The SDL
 * music-finished event clears the current segment so the next pick can happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlDotNet.Audio;
using SdlDotNet.Core;

namespace Jalromex.Sound
{
    public class MusicSequencer
    {
        /// <summary>
        /// Without the callback and handler, mCurrentSegment is never cleared and no second segment
        /// starts.
        /// </summary>
        public MusicSequencer()
        {
            // Must call this to get the MusicFinishedEvent
            MusicPlayer.EnableMusicFinishedCallback();

            // Must register function to the event
            Events.MusicFinished += new  EventHandler<MusicFinishedEventArgs>(OnMusicFinished);
        }

   
        #region Implementation

        public void AddSegment( string filename )
        {
            mSegments.Add(filename, new MusicSegment(filename));
        }

        public void Update(float timeInterval)
        {
            // While a segment plays the timer rests at or below zero; the next one starts on the
            // first Update after the finish event.
            if (mTimeUntilNext <= 0.0f)
            {
                if (mCurrentSegment == null)
                {
                    // Only choose a music segment if there is no music playing
                    SelectSegment(out mCurrentSegment);
                    mTimeUntilNext = AI.Utils.RandomInRange( 3.0f, 7.0f );

                    mCurrentSegment.Play();
                }
            }
            else
            {
                mTimeUntilNext -= timeInterval;
            }
        }


        /// <summary>
        /// Every segment has weight 1, so each is equally likely. With no segments the wheel
        /// returns its blank name, the lookup fails and segment is left null.
        /// </summary>
        private void SelectSegment(out MusicSegment segment)
        {
            // Build a wheel from the possible segments
            AI.RouletteWheel wheel = new AI.RouletteWheel();
            foreach (KeyValuePair<string, MusicSegment> kvp in mSegments)
            {
                float weight = 1.0f;
                wheel.AddSlice(kvp.Key, weight);
            }

            // Get the winner
            string selectedSegment = wheel.Spin();
            mSegments.TryGetValue( selectedSegment, out segment );
        }

        private void OnMusicFinished(object sender, MusicFinishedEventArgs e)
        {
            mLastSegment = mCurrentSegment;
            mCurrentSegment = null;
        }


        Dictionary<string, MusicSegment> mSegments = new Dictionary<string, MusicSegment>();

        MusicSegment mCurrentSegment = null;
        MusicSegment mLastSegment = null;
        float mTimeUntilNext = 2.0f;

        #endregion Implementation
    }
}
