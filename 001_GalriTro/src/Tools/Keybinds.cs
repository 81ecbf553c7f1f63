/*
 * Holds one player's map from action names to keys, with every action unbound until ResetKeybinds
 * swaps in a copy of a DefaultKeybinds preset.
 */
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace GalriTro.Tools;
public class Keybinds
{
    public Dictionary<string, Keys> Actions = new()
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

    /// <summary>
    /// Preset 0 copies Default, 1 copies Primary, and any other value, negatives included, copies
    /// Secondary. Copying means later edits to Actions leave the shared preset tables untouched.
    /// </summary>
    public void ResetKeybinds(int preset)
    {
        if (preset == 0)
            Actions = new Dictionary<string, Keys>(DefaultKeybinds.Default);
        else if (preset == 1)
            Actions = new Dictionary<string, Keys>(DefaultKeybinds.Primary);
        else
            Actions = new Dictionary<string, Keys>(DefaultKeybinds.Secondary);
    }
}
