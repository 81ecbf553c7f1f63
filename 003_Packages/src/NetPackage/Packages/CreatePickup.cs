/*
 * Short PositionX and PositionY plus a byte Index, so Formatter gives it a five-byte payload after
 * the type byte.
 */
using System;

namespace NetPackage
{
    public struct CreatePickup : IPackage
    {
        public CreatePickup(short PositionX, short PositionY, byte Index)
        {
            this.PositionX = PositionX;
            this.PositionY = PositionY;
            this.Index = Index;
        }

        public short PositionX { get; set; }
        public short PositionY { get; set; }
        public byte Index { get; set; }
    }
}
