/*
 * Selectable game modes: three values, starting at zero with LastManStanding.
 */
namespace GalriTro
{
    public enum Mode
    {
        LastManStanding,
        Deathmatch,
        NoChill,
    }
}
