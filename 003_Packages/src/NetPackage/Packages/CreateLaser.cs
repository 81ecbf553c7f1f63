/*
 * Short PositionX and PositionY plus sbyte Direction, giving Formatter a five-byte payload, six
 * bytes with the leading type index.
 */
namespace NetPackage
{
    public struct CreateLaser : IPackage
    {
        public CreateLaser(short PositionX, short PositionY, sbyte Direction)
        {
            this.PositionX = PositionX;
            this.PositionY = PositionY;
            this.Direction = Direction;
        }
        public short PositionX { get; set; }
        public short PositionY { get; set; }
        public sbyte Direction { get; set; }
    }
}
