/*
 * Implements a debris piece thrown by Explosion. It drifts by its own velocity, plays its
 * animation once at half opacity and then deactivates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class Fragment : Entity
	{
		public Fragment(Vector2 position, Vector2 velocity, float layer) : base("Fragment", position, layer, Rectangle.Empty)
		{
			this.ID = 30;
			this.MillisecondsPerFrame = 50;
			this.velocity = velocity;
		}

		public override void Update(GameTime gameTime)
		{
			this.Position.X += (float)(this.velocity.X * Game1.Delta);
			this.Position.Y += (float)(this.velocity.Y * Game1.Delta);
			// Horizontal speed loses 20% each update. Vertical speed drops by 0.2 per update down
			// to a floor of -3, so 3 becomes 2.8, 2.6 and so on until it settles at -3.
			this.velocity.X *= 0.8f;
			this.velocity.Y = Math.Max(this.velocity.Y - 0.2f, -3f);
			if (this.CurrentFrame == this.TotalFrames - 1)
			{
				this.done = true;
			}
			base.Update(gameTime);
			// This is checked after base.Update, so the piece deactivates in the same update the
			// animation wraps to frame 0.
			if (this.CurrentFrame == 0 && this.done)
			{
				this.IsActive = false;
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(this.Sprite.Texture, this.Position, this.SourceRectangle, Color.White * 0.5f, base.Rotation, this.Sprite.Origin, 1f, this.SpriteEffect, this.Layer);
		}

		private Vector2 velocity;

		private bool done;
	}
}
