/*
 * Package holding one bool Mirrored, counted by Formatter as a single byte.
 */
namespace NetPackage
{
    public struct Display : IPackage
    {
        public Display(bool Mirrored) { this.Mirrored = Mirrored; }
        public bool Mirrored { get; set; }
    }
}
