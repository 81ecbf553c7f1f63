/*
 * Package pairing a short UniqueID with an sbyte Direction; Formatter sizes its payload at three
 * bytes.
 */
namespace NetPackage
{
    public struct ActivateSmash : IPackage
    {
        public ActivateSmash(sbyte Direction, short UniqueID)
        {
            this.Direction = Direction;
            this.UniqueID = UniqueID;
        }

        public short UniqueID { get; set; }
        public sbyte Direction { get; set; }
    }
}
