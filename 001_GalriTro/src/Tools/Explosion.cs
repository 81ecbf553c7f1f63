/*
 * Produces a one-shot blast effect. Construction scatters 5 to 15 Fragment and 8 to 20 Smoke
 * entities at random points within 64 units of the centre, shakes the viewport and plays the
 * explosion sound. The entity then plays its animation once at 75% opacity and deactivates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class Explosion : Entity
	{
		public Explosion(Vector2 position) : base("FlashBig", position, 0.8f, Rectangle.Empty)
		{
			this.ID = 28;
			this.MillisecondsPerFrame = 50;

			// The generator is seeded from the object's hash code, so each explosion gets its own
			// scatter. Fragments fly outward along the angle from the centre, at most 4
			// horizontally and 3 vertically. Pieces below the centre get a layer 0.05 higher and
			// pieces above it 0.05 lower.
			Random rnd = new Random(GetHashCode());

			int count = rnd.Next(5, 16);
			for (int i = 0; i < count; i++)
			{
				Vector2 fragmentPosition = new Vector2(rnd.Next((int)this.Position.X - 64, (int)this.Position.X + 64), rnd.Next((int)this.Position.Y - 64, (int)this.Position.Y + 64));
				float angle = (float)Math.Atan2(fragmentPosition.Y - this.Position.Y, fragmentPosition.X - this.Position.X);
				EntityManager.AddEntity(new Fragment(fragmentPosition, new Vector2((float)(Math.Cos(angle) * 4.0), (float)(Math.Sin(angle) * 3.0)), (fragmentPosition.Y > this.Position.Y) ? (base.Layer + 0.05f) : (base.Layer - 0.05f)));
			}

			count = rnd.Next(8, 21);
			for (int j = 0; j < count; j++)
			{
				Vector2 smokePosition = new Vector2(rnd.Next((int)this.Position.X - 64, (int)this.Position.X + 64), rnd.Next((int)this.Position.Y - 64, (int)this.Position.Y + 64));
				EntityManager.AddEntity(new Smoke(smokePosition, (smokePosition.Y > this.Position.Y) ? (this.Layer + 0.05f) : (this.Layer - 0.05f)));
			}

			Game1.ShakeViewport(100, 10f);

			SoundEffectManager.PlaySound("Explosion");
		}

		public override void Update(GameTime gameTime)
		{
			// This check runs before done is set and before the frame advances, so the entity goes
			// inactive on the update after the animation wraps back to frame 0.
			if (this.CurrentFrame == 0 && this.done)
			{
				this.IsActive = false;
			}

			if (this.CurrentFrame == this.TotalFrames - 1)
			{
				this.done = true;
			}

			base.Update(gameTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(this.Sprite.Texture, this.Position, this.SourceRectangle, Color.White * 0.75f, base.Rotation, this.Sprite.Origin, 1f, this.SpriteEffect, this.Layer);
		}

		private bool done;
	}
}
