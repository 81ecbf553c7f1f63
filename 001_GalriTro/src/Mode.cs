namespace GalriTro
{
    public enum Mode
    {
        LastManStanding,
        Deathmatch,
        NoChill,

        // Other names the code uses for the same modes: the first mode is the default, classic one.
        LMS = LastManStanding,
        DM = Deathmatch,
        NC = NoChill,
        Normal = LastManStanding,
        Classic = LastManStanding,
        Default = LastManStanding,
    }
}
