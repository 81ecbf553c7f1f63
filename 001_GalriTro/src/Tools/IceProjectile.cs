/*
 * Implements a freezing bullet. Any non-dashing player it touches is switched to Frozen, and every
 * touched player, dashing or not, gets a short controller vibration. Its colour is a lightened
 * copy of the shooter's, and a reflection off an entity with ID 2 recolours it the same way for
 * the new creator. Portals teleport it, and tiles bounce it or stop it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class IceProjectile : Projectile
	{
		public IceProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color) : base("IceBullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
		{
			this.ID = 11;
			// Each channel moves toward 255 by a fixed share: 50% for red, 60% for green and 75%
			// for blue. With truncating int casts, (100, 100, 100) becomes (177, 193, 216).
			this.Color = new Color(this.Color.R + (int)((255 - this.Color.R) * 0.5f), this.Color.G + (int)((255 - this.Color.G) * 0.6f), this.Color.B + (int)((255 - this.Color.B) * 0.75f));
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// The sprite effect changes only at exact rotations of 0, -90 or 180 degrees. Any
			// other angle keeps the previous effect.
			if (MathHelper.ToDegrees(base.Rotation) == 0f)
			{
				this.SpriteEffect = SpriteEffects.None;
				return;
			}
			if (MathHelper.ToDegrees(base.Rotation) == -90f)
			{
				this.SpriteEffect = SpriteEffects.FlipHorizontally;
				return;
			}
			if (MathHelper.ToDegrees(base.Rotation) == 180f)
			{
				this.SpriteEffect = SpriteEffects.FlipVertically;
				return;
			}
		}

		public override void EntityCollision(Entity entity)
		{
			if(entity.ID == 2)
			{
				Player shieldUser = (Player)EntityManager.GetEntityWithUniqueId(entity.CreatorId);
				base.Velocity *= -1f;
				base.VxNew = -base.VxNew;
				base.VyNew = -base.VyNew;
				SoundEffectManager.PlaySound("Reflect");
				Color = new Color(shieldUser.PlayerColor.R + (int)((255f - shieldUser.PlayerColor.R) * 0.5f), shieldUser.PlayerColor.G + (int)((255 - shieldUser.PlayerColor.G) * 0.6f), shieldUser.PlayerColor.B + (int)((255 - shieldUser.PlayerColor.B) * 0.75f));
				CreatorId = entity.CreatorId;
			}
			else if (entity.ID == 61)
			{
				Portal portalEnter = (Portal)entity;
				if (!portalEnter.disapear)
				{
					foreach (Portal portalExit in EntityManager.GetEntitiesWithId(61))
					{
						if (portalExit != null && portalExit.CreatorId == entity.CreatorId && portalExit != entity && !portalExit.disapear)
						{
							if ((portalExit.SpriteEffect == SpriteEffects.FlipHorizontally && this.Velocity.X > 0f) || (portalExit.SpriteEffect == SpriteEffects.None && this.Velocity.X < 0f))
							{
								this.Velocity *= -1f;
								base.VxNew = -base.VxNew;
								base.VyNew = -base.VyNew;
							}

							this.Position.X = portalExit.CollisionRectangle.X;
							this.Position.Y = portalExit.CollisionRectangle.Y + 8;

							portalExit.disapear = true;
							portalEnter.disapear = true;

							if (GameSettings.LimitedAbilities)
							{
								Player projectileCreator = (Player)EntityManager.GetEntityWithUniqueId(CreatorId);

								if (GameSettings.LimitedAbilities)
								{
									projectileCreator.PlayerAbility = Player.Ability.None;
									projectileCreator.AbilityIndex = -1;
								}
							}
						}
					}
				}
			}
			else
			{
				base.EntityCollision(entity);
			}
			// This runs after the branches above, so a player hit has already passed through
			// base.EntityCollision before the freeze.
			if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
			{
				Player victim = (Player)entity;
				if(victim.PlayerState != Player.State.Dashing)
					victim.SwitchState(Player.State.Frozen);
				victim.VibrateController(100, 1.0f);
			}
		}

		public override void TileCollision(Extras tile)
		{
			base.TileCollision(tile);
			if (this.tileCollision)
			{
				if (tile.ricochet && tile.realAlpha > 0f)
				{
					// Unlike the other projectiles, a ricochet here also marks the bullet as
					// dropped.
					this.DropBullet();
					this.HitAnimation();
					this.Velocity *= -1f;
					base.VxNew = -base.VxNew;
					base.VyNew = -base.VyNew;
					SoundEffectManager.PlaySound("Reflect");
					return;
				}
				this.DropBullet();
				this.HitAnimation();
				base.VxNew = 0;
				base.VyNew = 0;
				this.Velocity = Vector2.Zero;
				this.IsActive = false;
			}
		}

		/// <summary>
		/// Sets HasDropped only and skips the base drop.
		/// </summary>
		public override void DropBullet()
		{
			if (!this.HasDropped)
			{
				this.HasDropped = true;
			}
		}
	}
}
