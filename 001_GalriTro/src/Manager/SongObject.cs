/*
 * SongObject pairs a name with a Song and carries a NextSong link, so songs can be chained into a
 * singly linked list and found by name. The constructor leaves each node unlinked.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace GalriTro.Manager
{
    class SongObject
    {
        private string songName;
        private Song song;

        private SongObject nextSong;

        public SongObject NextSong
        {
            get { return nextSong; }
            set { nextSong = value; }
        }

        public string SongName
        {
            get { return songName; }
            set { songName = value; }
        }

        public Song SongAcc
        {
            get { return song; }
            set { song = value; }
        }

        public SongObject(string name, Song song)
        {
            nextSong = null;
            songName = name;
            this.song = song;

        }
    }
}
