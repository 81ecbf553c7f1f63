using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	// Token: 0x0200017B RID: 379
	internal class Fragment : Entity
	{
		// Token: 0x0600075B RID: 1883 RVA: 0x00012F3F File Offset: 0x0001113F
		public Fragment(Vector2 position, Vector2 velocity, float layer) : base("Fragment", position, layer, Rectangle.Empty)
		{
			this.ID = 30;
			this.MillisecondsPerFrame = 50;
			this.velocity = velocity;
		}

		// Token: 0x0600075C RID: 1884 RVA: 0x00067BB0 File Offset: 0x00065DB0
		public override void Update(GameTime gameTime)
		{
			this.Position.X += (float)(this.velocity.X * Game1.Delta);
			this.Position.Y += (float)(this.velocity.Y * Game1.Delta);
			this.velocity.X *= 0.8f;
			this.velocity.Y = Math.Max(this.velocity.Y - 0.2f, -3f);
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

		// Token: 0x0600075D RID: 1885 RVA: 0x00067C8C File Offset: 0x00065E8C
		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(this.Sprite.Texture, this.Position, new Rectangle?(this.SourceRectangle), Color.White * 0.5f, base.Rotation, this.Sprite.Origin, 1f, this.SpriteEffect, this.Layer);
		}

		// Token: 0x04000F48 RID: 3912
		private Vector2 velocity;

		// Token: 0x04000F49 RID: 3913
		private bool done;
	}
}
