/*
 * SoundEffectObject pairs a name with a SoundEffect and carries a NextSound link, so effects can
 * be chained into a singly linked list and found by name. The constructor leaves each node
 * unlinked.
 */
using Microsoft.Xna.Framework.Audio;

namespace GalriTro.Manager
{
    class SoundEffectObject
    {
        private string soundName;
        private SoundEffect sound;

        private SoundEffectObject nextSound;

        public SoundEffectObject NextSound
        {
            get { return nextSound; }
            set { nextSound = value; }
        }

        public string SoundName
        {
            get { return soundName; }
            set { soundName = value; }
        }

        public SoundEffect SoundEffectAcc
        {
            get { return sound; }
            set { sound = value; }
        }

        public SoundEffectObject(string name, SoundEffect sound)
        {
            nextSound = null;
            soundName = name;
            this.sound = sound;

        }
    }
}
