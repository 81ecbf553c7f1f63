/*
 * A value-type package with the same position, velocity and byte ID as BulletState, plus a Spawned
 * flag. The constructor copies every argument into its property.
 */
namespace NetPackage
{
    public struct CreateBullet : IPackage
    {
        public CreateBullet(float X, float Y, float VelocityX, float VelocityY, byte ID, bool Spawned)
        {
            this.X = X;
            this.Y = Y;
            this.VelocityX = VelocityX;
            this.VelocityY = VelocityY;
            this.ID = ID;
            this.Spawned = Spawned;
        }
        public float X { get; set; }
        public float Y { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }
        public byte ID { get; set; }
        public bool Spawned { get; set; }
    }
}
