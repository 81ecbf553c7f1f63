/*
 * Package holding one short UniqueID; Formatter writes it as two payload bytes.
 */
namespace NetPackage
{
    public struct ActivateFragile : IPackage
    {
        public ActivateFragile(short UniqueID) { this.UniqueID = UniqueID; }
        public short UniqueID { get; set; }
    }
}
