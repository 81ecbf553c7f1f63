using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	// Token: 0x0200017D RID: 381
	internal class Smoke : Entity
	{
		// Token: 0x06000761 RID: 1889 RVA: 0x00012F86 File Offset: 0x00011186
		public Smoke(Vector2 position, float layer) : base("Smoke", position, layer, Rectangle.Empty)
		{
			this.ID = 29;
			this.MillisecondsPerFrame = 50;
		}

		// Token: 0x06000762 RID: 1890 RVA: 0x00067CF0 File Offset: 0x00065EF0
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

		// Token: 0x06000763 RID: 1891 RVA: 0x00067C8C File Offset: 0x00065E8C
		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(this.Sprite.Texture, this.Position, new Rectangle?(this.SourceRectangle), Color.White * 0.5f, base.Rotation, this.Sprite.Origin, 1f, this.SpriteEffect, this.Layer);
		}

		// Token: 0x04000F4B RID: 3915
		private bool done;
	}
}
