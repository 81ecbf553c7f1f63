/*
 * Saves the static Settings options and each player's key bindings to temp files, loads them back,
 * and checks the values. It also checks that missing files restore the defaults. Each test changes
 * the values between saving and loading, so a load that did nothing would fail. The assembly
 * attribute below turns off parallel runs for every test class in this assembly, because the
 * classes share static game state.
 */
using System.IO;
using GalriTro.Tools;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriTro.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// A random name in the temp folder that does not exist yet. MissingFilesGiveTheDefaults
        /// relies on that.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void OptionsAreSavedAndReadBack()
        {
            string file = TempFile();
            Settings.Scale = 3;
            Settings.DisplayMode = Settings.Display.Borderless;
            Settings.RefreshRate = 144;
            Settings.SFXVolume = 0.8f;
            Settings.MusicVolume = 0.1f;
            Settings.VerticalSync = true;
            Settings.Vibration = false;
            Settings.Splatter = false;
            Settings.SaveConfig(file);

            Settings.Scale = 1;
            Settings.DisplayMode = Settings.Display.Windowed;
            Settings.RefreshRate = 60;
            Settings.SFXVolume = Settings.MusicVolume = 0;
            Settings.VerticalSync = false;
            Settings.Vibration = Settings.Splatter = true;
            Settings.LoadConfig(file);

            Assert.Equal(3, Settings.Scale);
            Assert.Equal(Settings.Display.Borderless, Settings.DisplayMode);
            Assert.Equal(144, Settings.RefreshRate);
            // Float equality is exact here, so the volumes must come back without loss.
            Assert.Equal(0.8f, Settings.SFXVolume);
            Assert.Equal(0.1f, Settings.MusicVolume);
            Assert.True(Settings.VerticalSync);
            Assert.False(Settings.Vibration);
            Assert.False(Settings.Splatter);
            File.Delete(file);
        }

        [Fact]
        public void KeyBindingsAreSavedAndReadBack()
        {
            string file = TempFile();
            // ResetKeybinds takes the player index, so the defaults differ by player. Player 0
            // fires with OemPeriod and jumps with RightShift, while player 1 fires with F.
            Settings.KeybindsArray[0].ResetKeybinds(0);
            Settings.KeybindsArray[3].ResetKeybinds(3);
            Settings.KeybindsArray[0].Actions["action_jump"] = Keys.J;
            Settings.KeybindsArray[3].Actions["menu_select"] = Keys.NumPad5;
            Settings.SaveKeybinds(file);

            Settings.KeybindsArray[0].ResetKeybinds(0);
            Settings.KeybindsArray[3].ResetKeybinds(3);
            // Loading after a reset must bring back both the changed keys and the untouched
            // defaults.
            Settings.LoadKeybinds(file);

            Assert.Equal(Keys.J, Settings.KeybindsArray[0].Actions["action_jump"]);
            Assert.Equal(Keys.OemPeriod, Settings.KeybindsArray[0].Actions["action_fire"]);
            Assert.Equal(Keys.NumPad5, Settings.KeybindsArray[3].Actions["menu_select"]);
            File.Delete(file);
        }

        [Fact]
        public void MissingFilesGiveTheDefaults()
        {
            string file = TempFile();
            // A changed binding that loading from a missing file is expected to set back to F.
            Settings.KeybindsArray[1].Actions["action_fire"] = Keys.Z;

            // The temp file was never written, so both loads take the missing-file path.
            Settings.LoadConfig(file);
            Settings.LoadKeybinds(file);

            Assert.Equal(Keys.F, Settings.KeybindsArray[1].Actions["action_fire"]);
            Assert.Equal(Keys.RightShift, Settings.KeybindsArray[0].Actions["action_jump"]);
        }
    }
}
