/*
 * Keeps songs in a singly linked chain that starts at firstSong. AddSongObject appends at the tail
 * by walking the whole chain, and PlaySong walks from the head to the first entry with the given
 * name and hands its Song to MediaPlayer.
 */
using Microsoft.Xna.Framework.Media;

namespace GalriTro.Manager
{
    /// <summary>
    /// Holds the songs by name, as a list over SongObject.NextSong, and plays them.
    /// </summary>
    static class SongManager
    {
        private static SongObject firstSong;

        public static void AddSongObject(string name, Song song)
        {
            SongObject songObject = new SongObject(name, song);

            if (firstSong == null)
            {
                firstSong = songObject;
                return;
            }

            SongObject tempSong = firstSong;
            while (tempSong.NextSong != null)
                tempSong = tempSong.NextSong;

            tempSong.NextSong = songObject;
        }

        public static void PlaySong(string name)
        {
            SongObject tempSong = firstSong;
            // Duplicate names are accepted on add, but only the earliest one is ever found. An
            // unknown name plays nothing.
            while (tempSong != null && tempSong.SongName != name)
                tempSong = tempSong.NextSong;

            if (tempSong != null)
                MediaPlayer.Play(tempSong.SongAcc);
        }
    }
}
