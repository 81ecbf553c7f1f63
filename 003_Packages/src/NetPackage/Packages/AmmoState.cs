/*
 * Bool plus ulong UserID package; Formatter sizes its payload at 1 + 8 = 9 bytes.
 */
namespace NetPackage
{
    public struct AmmoState : IPackage
    {
        public AmmoState(bool HasBullet, ulong UserID) { this.HasBullet = HasBullet; this.UserID = UserID; }
        public bool HasBullet { get; set; }

        public ulong UserID { get; set; }

    }
}
