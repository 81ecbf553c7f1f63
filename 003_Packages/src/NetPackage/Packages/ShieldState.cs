/*
 * Package holding one bool IsActive, written by Formatter as one byte.
 */
namespace NetPackage
{
    public struct ShieldState : IPackage
    {
        public ShieldState(bool IsActive)
        {
            this.IsActive = IsActive;
        }
        public bool IsActive { get; set; }
    }
}
