/*
 * Byte ID plus ulong UserID; Formatter sizes the payload at 1 + 8 = 9 bytes.
 */
namespace NetPackage
{
    public struct DestroyBullet : IPackage
    {
        public DestroyBullet(byte ID, ulong UserID)
        {
            this.ID = ID;
            this.UserID = UserID;
        }
        public byte ID { get; set; }
        public ulong UserID { get; set; }
    }
}
