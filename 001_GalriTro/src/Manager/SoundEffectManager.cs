/*
 * Keeps sound effects in a singly linked chain that starts at firstSound, appending at the tail on
 * add. PlaySound walks from the head to the first entry with the given name and plays it once.
 */
using GalriTro.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace GalriTro.Manager
{
    /// <summary>
    /// Holds the sound effects by name, as a list over SoundEffectObject.NextSound, and plays them at the effects volume.
    /// </summary>
    static class SoundEffectManager
    {
        private static SoundEffectObject firstSound;

        public static void AddSoundObject(string name, SoundEffect sound)
        {
            SoundEffectObject soundObject = new SoundEffectObject(name, sound);

            if (firstSound == null)
            {
                firstSound = soundObject;
                return;
            }

            SoundEffectObject tempSound = firstSound;
            while (tempSound.NextSound != null)
                tempSound = tempSound.NextSound;

            tempSound.NextSound = soundObject;
        }

        public static void PlaySound(string name)
        {
            SoundEffectObject tempSound = firstSound;
            while (tempSound != null && tempSound.SoundName != name)
                tempSound = tempSound.NextSound;

            // The volume is Settings.SFXVolume clamped to 0..1, so 1.4 plays at 1.0 and -0.2 at 0.
            // Pitch and pan are 0, and a name that is not found plays nothing.
            tempSound?.SoundEffectAcc.Play(MathHelper.Clamp(Settings.SFXVolume, 0.0f, 1.0f), 0.0f, 0.0f);
        }
    }
}
