/*
 * Implements a portal drawn in its creator's colour, with a collision strip one unit wide and 16
 * tall. Construction deactivates it if it touches a smash tile. If the creator has two or more
 * live portals, construction marks the one with the lowest UniqueId to disappear. Each update
 * eases the vertical scale in or out and nudges the portal one unit at a time away from tiles at
 * its top or bottom. Projectiles pair portals by creatorID and set disapear on both after a pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class Portal : Entity
	{
		/// <summary>
		/// The strip sits 22 units right of position when flipped and 1 unit left otherwise, and
		/// starts 8 units above position.
		/// </summary>
		public Portal(Vector2 position, float layer, Color color, SpriteEffects spriteEffect, int creatorID)
		: base("Portal", position, layer, new Rectangle((int)position.X + ((spriteEffect == SpriteEffects.FlipHorizontally) ? 22 : -1), (int)position.Y - 8, 1, 16))
		{
			this.ID = 61;
			this.color = color;
			this.creatorID = creatorID;
			this.SpriteEffect = spriteEffect;
			
			foreach (ExtraTiles extra in Map.ExtraTiles)
			{
				// The smash tile's rectangle is widened by one unit on each side, so a portal
				// right against it also counts.
				if (extra.smash && CollisionRectangle.Intersects(new Rectangle(extra.collisionRectangle.X - 1, extra.collisionRectangle.Y, extra.collisionRectangle.Width + 2, extra.collisionRectangle.Height)))
				{
					this.IsActive = false;
				}
			}

			if (this.IsActive)
			{
				int count = 0;
				int lowestUniqueId = 0;
				Portal oldest = null;
				foreach (Portal portal in EntityManager.GetEntitiesWithId(this.ID))
				{
					if (portal != null && portal.creatorID == this.creatorID && !portal.disapear)
					{
						if (lowestUniqueId == 0)
						{
							oldest = portal;
							lowestUniqueId = portal.UniqueId;
						}
						else if (lowestUniqueId > portal.UniqueId)
						{
							oldest = portal;
							lowestUniqueId = portal.UniqueId;
						}
						count++;
					}
				}

				// Counts live portals of this creator registered in EntityManager. With two or
				// more, the one with the lowest UniqueId starts disappearing.
				if (count > 1)
				{
					oldest.disapear = true;
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			if (this.disapear)
			{
				// Shrinks by 10% per update. From full scale 1 it drops below 0.07 after 26
				// updates (0.9^26 ≈ 0.065).
				this.scale *= 0.9f;

				if (this.scale < 0.07f)
				{
					this.IsActive = false;
				}
			}
			else
			{
				// Eases toward 1 by a tenth of the remaining gap. Starting from the default 0,
				// that gives 0.1, 0.19, 0.271 and so on.
				this.scale += (1f - scale) * 0.1f;
			}

			this.MoveOut();
			base.Update(gameTime);
		}

		/// <summary>
		/// Probes one-unit squares at the strip's top and bottom. Each tile touching the top pushes
		/// the portal down one unit, each touching the bottom pushes it up, and Position moves
		/// along. Repeated every update, this steps the portal clear of floors and ceilings.
		/// </summary>
		private void MoveOut()
		{
			Rectangle prepareTopMove = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Y, 1, 1);
			Rectangle prepareBottomMove = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Bottom - 1, 1, 1);

			foreach (CollisionTiles tile in Map.CollisionTiles)
			{
				if (prepareTopMove.Intersects(tile.collisionRectangle))
				{
					this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Y + 1, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
					this.Position.Y += 1f;
				}
				if (prepareBottomMove.Intersects(tile.collisionRectangle))
				{
					this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Y - 1, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
					this.Position.Y -= 1f;
				}
			}

			foreach (ExtraTiles extra in Map.ExtraTiles)
			{
				if (prepareTopMove.Intersects(extra.collisionRectangle))
				{
					this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Y + 1, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
					this.Position.Y += 1f;
				}
				if (prepareBottomMove.Intersects(extra.collisionRectangle))
				{
					this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, this.CollisionRectangle.Y - 1, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
					this.Position.Y -= 1f;
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// Only the vertical scale varies, so appearing and vanishing stretch the portal along
			// its height.
			spriteBatch.Draw(this.Sprite.Texture, this.Position, this.SourceRectangle, this.color * base.Alpha, base.Rotation, this.Sprite.Origin, new Vector2(1f, this.scale), this.SpriteEffect, this.Layer);
		}

		private float scale;

		private Color color;

		public bool disapear;

		public int creatorID;
	}
}
