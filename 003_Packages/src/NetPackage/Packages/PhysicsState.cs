/*
 * A value-type package holding a position and a velocity as four floats, filled one argument per
 * property by the constructor.
 */
namespace NetPackage
{
    public struct PhysicsState : IPackage
    {
        public PhysicsState(float X, float Y, float VelocityX, float VelocityY)
        {
            this.X = X;
            this.Y = Y;
            this.VelocityX = VelocityX;
            this.VelocityY = VelocityY;
        }
        public float X { get; set; }
        public float Y { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }
    }
}
