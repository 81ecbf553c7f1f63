/*
 * Implements a smoke puff spawned by Explosion. It rises by Game1.Delta each update, plays its
 * animation once at half opacity and deactivates when the animation wraps back to frame 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class Smoke : Entity
	{
		public Smoke(Vector2 position, float layer) : base("Smoke", position, layer, Rectangle.Empty)
		{
			this.ID = 29;
			this.MillisecondsPerFrame = 50;
		}

		public override void Update(GameTime gameTime)
		{
			this.Position.Y -= (float)(1.0 * Game1.Delta);
			if (this.CurrentFrame == this.TotalFrames - 1)
			{
				this.done = true;
			}
			base.Update(gameTime);
			if (this.CurrentFrame == 0 && this.done)
			{
				this.IsActive = false;
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(this.Sprite.Texture, this.Position, this.SourceRectangle, Color.White * 0.5f, base.Rotation, this.Sprite.Origin, 1f, this.SpriteEffect, this.Layer);
		}

		private bool done;
	}
}
