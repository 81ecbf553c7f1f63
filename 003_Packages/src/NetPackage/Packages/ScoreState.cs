/*
 * Byte Kills plus ulong UserID, encoded by Formatter as a nine-byte payload.
 */
namespace NetPackage
{
    public struct ScoreState : IPackage
    {
        public ScoreState(byte Kills, ulong UserID) { this.Kills = Kills; this.UserID = UserID; }
        public byte Kills { get; set; }
        public ulong UserID { get; set; }
    }
}
