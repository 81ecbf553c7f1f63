/*
 * Button phases per action, advanced by ControllerInput once per poll.
 */
namespace GalriTro.Input
{
    public enum InputState
    {
        IsReleased,
        Pressed,
        IsPressed,
        Released,
        Delay
    }
}
