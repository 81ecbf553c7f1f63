/*
 * A value-type package with a bullet's position, velocity and byte ID. The constructor copies each
 * argument into its settable property.
 */
namespace NetPackage
{
    public struct BulletState : IPackage
    {
        public BulletState(float X, float Y, float VelocityX, float VelocityY, byte ID)
        {
            this.X = X;
            this.Y = Y;
            this.VelocityX = VelocityX;
            this.VelocityY = VelocityY;
            this.ID = ID;
        }
        public float X { get; set; }
        public float Y { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }
        public byte ID { get; set; }
    }
}
