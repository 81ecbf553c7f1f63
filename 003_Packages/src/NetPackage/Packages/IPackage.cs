/*
 * An empty marker interface implemented by BulletState, CreateBullet and PhysicsState.
 */
namespace NetPackage
{
    public interface IPackage
    {
    }
}
