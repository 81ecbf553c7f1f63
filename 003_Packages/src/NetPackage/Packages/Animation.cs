/*
 * Package holding a single byte AnimationFrame, one payload byte on the wire.
 */
namespace NetPackage
{
    public struct Animation : IPackage
    {
        public Animation(byte AnimationFrame) { this.AnimationFrame = AnimationFrame; }
        public byte AnimationFrame { get; set; }
    }
}
