/*
 * Holds the string identifiers for input bindings: four gameplay actions carry an "action_" prefix
 * and eight menu commands a "menu_" prefix. Each is a constant that other code compares against.
 */
using Microsoft.Xna.Framework.Input;

namespace GalriTro.Input
{
    public class Button
    {
        // Action
        public const string Jump = "action_jump";
        public const string Fire = "action_fire";
        public const string Pause = "action_pause";
        public const string Ability = "action_ability";

        // Menu
        public const string Up = "menu_up";
        public const string Down = "menu_down";
        public const string Left = "menu_left";
        public const string Right = "menu_right";
        public const string Select = "menu_select";
        public const string Cancel = "menu_cancel";
        public const string Random = "menu_random";
        public const string Custom = "menu_custom";
    }
}
