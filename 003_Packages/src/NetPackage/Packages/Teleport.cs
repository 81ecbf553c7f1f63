/*
 * Two shorts, StartX and EndX, which Formatter encodes as a four-byte payload.
 */
namespace NetPackage
{
    public struct Teleport : IPackage
    {
        public Teleport(short StartX, short EndX)
        {
            this.StartX = StartX;
            this.EndX = EndX;
        }
        public short StartX { get; set; }
        public short EndX { get; set; }
    }
}
