/*
 * Float X and Y plus sbyte Direction; Formatter sizes the payload at 4 + 4 + 1 = 9 bytes.
 */
namespace NetPackage
{
    public struct ChangeDirectoion : IPackage
    {
        public ChangeDirectoion(float X, float Y, sbyte Direction)
        {
            this.X = X;
            this.Y = Y;
            this.Direction = Direction;
        }
        public float X { get; set; }
        public float Y { get; set; }
        public sbyte Direction { get; set; }
    }
}
