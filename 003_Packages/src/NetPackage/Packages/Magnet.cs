/*
 * Byte BulletID plus ulong UserID; Formatter gives it a nine-byte payload after the type index.
 */
namespace NetPackage
{
    public struct Magnet : IPackage
    {
        public Magnet(byte BulletID, ulong UserID)
        {
            this.BulletID = BulletID;
            this.UserID = UserID;
        }
        public ulong UserID { get; set; }
        public byte BulletID { get; set; }
    }
}
