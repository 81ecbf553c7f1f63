/*
 * Keeps game settings in static SharpConfig Setting objects, exposed through typed properties, and
 * loads or saves them as a "Settings" section. It also keeps eight per-player Keybinds and stores
 * each as its own "Keybinds Index=n" section. A missing settings file leaves defaults in place; a
 * missing keybinds file applies presets to the first two players only.
 */
using ICSharpCode.SharpZipLib.BZip2;
using Microsoft.Xna.Framework.Input;
using SharpConfig;
using System;
using System.IO;

namespace GalriTro.Tools;
public class Settings
{
    /// <summary>
    /// The default keybinds array
    /// </summary>
    public static Keybinds[] KeybindsArray = new Keybinds[] { new Keybinds(), new Keybinds(), new Keybinds(), new Keybinds(), new Keybinds(), new Keybinds(), new Keybinds(), new Keybinds() };

    /// <summary>
    /// Each property reads and writes its Setting object directly, so SaveConfig writes whatever
    /// the properties hold at that moment.
    /// </summary>
    public static int Scale { get => scale.IntValue; set => scale.IntValue = value; }
    /// <summary>
    /// The mode is stored as text and parsed on every read; a string that names no Display member,
    /// case included, makes Enum.Parse throw ArgumentException.
    /// </summary>
    public static Display DisplayMode { get => (Display)Enum.Parse(typeof(Display), displayMode.StringValue); set => displayMode.StringValue = value.ToString(); }
    public static float SFXVolume { get => sfxVolume.FloatValue; set => sfxVolume.FloatValue = value; }
    public static int RefreshRate { get => refreshRate.IntValue; set => refreshRate.IntValue = value; }
    public static float MusicVolume { get => musicVolume.FloatValue; set => musicVolume.FloatValue = value; }
    public static bool VerticalSync { get => verticalSync.BoolValue; set => verticalSync.BoolValue = value; }
    public static bool Vibration { get => vibration.BoolValue; set => vibration.BoolValue = value; }
    public static bool Splatter { get => splatter.BoolValue; set => splatter.BoolValue = value; }

    public enum Display { Windowed, Borderless, Fullscreen }

    /// <summary>
    /// These objects are the only storage: the properties wrap them and SaveConfig adds these same
    /// instances to the saved section.
    /// </summary>
    private static Setting scale = new("Scale", 2);
    private static Setting displayMode = new("DisplayMode", Display.Windowed.ToString());
    private static Setting sfxVolume = new("SFXVolume", 0.5f);
    private static Setting refreshRate = new("RefreshRate", 60);
    private static Setting musicVolume = new("MusicVolume", 0.5f);
    private static Setting verticalSync = new("VerticalSync", false);
    private static Setting vibration = new("Vibration", true);
    private static Setting splatter = new("Splatter", true);

    /// <summary>
    /// Loads the Config file and stores them
    /// </summary>
    /// <param name="configName"></param>
    public static void LoadConfig(string configName)
    {
        // Without the file, every setting keeps the defaults set on the fields above.
        if (File.Exists(configName))
        {
            Configuration config = Configuration.LoadFromFile(configName);

            Section settings = config["Settings"];

            Scale = settings["Scale"].IntValue;
            // The text goes through Enum.Parse and back to a string through the setter, so an
            // unknown mode name throws here instead of being stored.
            DisplayMode = (Display)Enum.Parse(typeof(Display), settings["DisplayMode"].StringValue);
            RefreshRate = settings["RefreshRate"].IntValue;
            SFXVolume = settings["SFXVolume"].FloatValue;
            MusicVolume = settings["MusicVolume"].FloatValue;
            VerticalSync = settings["VerticalSync"].BoolValue;
            Vibration = settings["Vibration"].BoolValue;
            Splatter = settings["Splatter"].BoolValue;
        }
    }

    /// <summary>
    /// Saves the Config file
    /// </summary>
    public static void SaveConfig(string configName)
    {
        Configuration config = new();

        Section section = new("Settings");

        // Names written here match the keys LoadConfig reads, and the add order is the order they
        // appear in the file.
        section.Add(scale);
        section.Add(displayMode);
        section.Add(refreshRate);
        section.Add(sfxVolume);
        section.Add(musicVolume);
        section.Add(verticalSync);
        section.Add(vibration);
        section.Add(splatter);

        config.Add(section);

        config.SaveToFile(configName);
    }

    /// <summary>
    /// Loads the Keybinds file and stores them
    /// </summary>
    /// <param name="configName"></param>
    public static void LoadKeybinds(string configName)
    {
        if (File.Exists(configName))
        {
            Configuration config = Configuration.LoadFromFile(configName);

            int i = 0;
            // The running index pairs entry n of KeybindsArray with section "Keybinds Index=n",
            // the scheme SaveKeybinds writes.
            foreach (Keybinds keybinds in KeybindsArray)
            {
                // Each stored setting overwrites or adds an action by name; actions absent from
                // the section keep their current key.
                Section keyConfigs = config["Keybinds Index=" + i];
                foreach (Setting setting in keyConfigs)
                    keybinds.Actions[setting.Name] = setting.GetValue<Keys>();

                i++;
            }
        }
        else
        {
            // Only players 0 and 1 get presets, Default and Primary; indexes 2 to 7 stay at the
            // all-None map from the Keybinds initializer.
            KeybindsArray[0].ResetKeybinds(0);
            KeybindsArray[1].ResetKeybinds(1);
        }
    }

    /// <summary>
    /// Saves the Keybinds file
    /// </summary>
    public static void SaveKeybinds(string configName)
    {
        Configuration config = new();

        int i = 0;
        foreach (Keybinds keybinds in KeybindsArray)
        {
            Section section = new("Keybinds Index=" + i);

            // Incremented right after the section is named, so eight entries yield indexes 0 to 7.
            i++;

            foreach (var action in keybinds.Actions)
            {
                Setting setting = new(action.Key);
                // Keys are stored as enum values, which LoadKeybinds reads back with
                // GetValue<Keys>.
                setting.SetValue(action.Value);

                section.Add(setting);
            }

            config.Add(section);
        }

        config.SaveToFile(configName);
    }
}

/// <summary>
/// Shared preset tables; ResetKeybinds always copies them so no player's edits reach these
/// dictionaries.
/// </summary>
internal class DefaultKeybinds
{
    public static System.Collections.Generic.Dictionary<string, Keys> Default = new()
    {
        { "action_jump", Keys.RightShift },
        { "action_fire", Keys.OemPeriod },
        { "action_pause", Keys.Delete },
        { "action_ability", Keys.OemComma },

        { "menu_up", Keys.Up },
        { "menu_down", Keys.Down },
        { "menu_left", Keys.Left },
        { "menu_right", Keys.Right },
        { "menu_select", Keys.Enter },
        { "menu_cancel", Keys.Back },
        { "menu_random", Keys.R },
        { "menu_custom", Keys.C },
    };

    /// <summary>
    /// Leaves menu_random and menu_custom unbound, unlike Default.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, Keys> Primary = new()
    {
        { "action_jump", Keys.G },
        { "action_fire", Keys.F },
        { "action_pause", Keys.Escape },
        { "action_ability", Keys.H },

        { "menu_up", Keys.W },
        { "menu_down", Keys.S },
        { "menu_left", Keys.A },
        { "menu_right", Keys.D },
        { "menu_select", Keys.E },
        { "menu_cancel", Keys.Q },
        { "menu_random", Keys.None }, // Not default
        { "menu_custom", Keys.None }, // Not default
    };

    /// <summary>
    /// Every action is None, the same as a fresh Keybinds map; it is the fallback for any preset
    /// number other than 0 or 1.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, Keys> Secondary = new()
    {
        { "action_jump", Keys.None },
        { "action_fire", Keys.None },
        { "action_pause", Keys.None },
        { "action_ability", Keys.None },

        { "menu_up", Keys.None },
        { "menu_down", Keys.None },
        { "menu_left", Keys.None },
        { "menu_right", Keys.None },
        { "menu_select", Keys.None },
        { "menu_cancel", Keys.None },
        { "menu_random", Keys.None },
        { "menu_custom", Keys.None },
    };
}
