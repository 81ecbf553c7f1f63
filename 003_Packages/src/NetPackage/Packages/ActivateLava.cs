/*
 * Package holding one short RandomY, sent as two payload bytes by Formatter.
 */
namespace NetPackage
{
    public struct ActivateLava : IPackage
    {
        public ActivateLava(short RandomY) { this.RandomY = RandomY; }
        public short RandomY { get; set; }
    }
}
