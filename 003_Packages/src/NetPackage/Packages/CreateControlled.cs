/*
 * Short X and Y with an sbyte Direction, which Formatter encodes as a five-byte payload.
 */
namespace NetPackage
{
    public struct CreateControlled : IPackage
    {
        public CreateControlled(short X, short Y, sbyte Direction)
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
