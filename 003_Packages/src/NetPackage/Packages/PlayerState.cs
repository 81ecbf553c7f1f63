/*
 * Package holding one byte NewState, a single payload byte on the wire.
 */
namespace NetPackage
{
    public struct PlayerState : IPackage
    {
        public PlayerState(byte NewState) { this.NewState = NewState; }
        public byte NewState { get; set; }
    }
}
