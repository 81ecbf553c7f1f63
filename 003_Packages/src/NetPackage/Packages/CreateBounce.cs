/*
 * Short X and Y plus sbyte Direction; Formatter sizes the payload at 2 + 2 + 1 = 5 bytes.
 */
namespace NetPackage
{
    public struct CreateBounce : IPackage
    {
        public CreateBounce(short X, short Y, sbyte Direction)
        {
            this.X = X;
            this.Y = Y;
            this.Direction = Direction;
        }
        public short X { get; set; }
        public short Y { get; set; }
        public sbyte Direction { get; set; }
    }
}
