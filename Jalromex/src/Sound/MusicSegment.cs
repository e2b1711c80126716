/*
 * Loads an .ogg track by name from the data folder's background music directory and plays it.
 */
using SdlDotNet.Audio;

namespace Jalromex.Sound
{
    class MusicSegment
    {
        private Music mMusic;

        internal MusicSegment(string filename)
        {
            mMusic = new Music(Program.DataPath + "Resources/Audio/BGM/" + filename + ".ogg");
        }

        internal void Play()
        {
            mMusic.Play(1); 
        }
    }
}
