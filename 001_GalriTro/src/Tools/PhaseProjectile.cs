/*
 * Implements a bullet that crosses the first wall it enters and stops at the next one. Update sets
 * react once the bullet overlaps tiles, and sets phased once it has left them again. TileCollision
 * does nothing until phased is set. Player hits knock the victim back and credit the creator, an
 * entity with ID 2 reflects the bullet, and portals teleport it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
	internal class PhaseProjectile : Projectile
	{
		public PhaseProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color) : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
		{
			this.ID = 12;
		}

		public override void EntityCollision(Entity entity)
		{
			// Nothing counts during slow motion or against a dashing victim. In NoChill mode a hit
			// also raises the attacker's horizontal VelocityMax by 0.25. This branch falls through
			// to base.EntityCollision.
			if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
			{
				if (!GameController.SlowMotion)
				{
					Player victim = (Player)entity;
					Player attacker = (Player)EntityManager.GetEntityWithUniqueId(this.CreatorId);

					if (attacker != null && GameSettings.Gamemode != Mode.LastManStanding && victim.PlayerState != Player.State.Dashing && GameSettings.Gamemode == Mode.NoChill)
					{
						attacker.VelocityMax += new Vector2(0.25f, 0f);
					}

					if (victim.PlayerState != Player.State.Dashing)
					{
						if (attacker != null)
							attacker.Kills++;
						victim.SwitchState(Player.State.Knockback);
						if (attacker != null)
							victim.GotKilled?.Invoke(attacker);
					}
				}
			}
			if (entity.ID == 2)
			{
				Player shieldUser = (Player)EntityManager.GetEntityWithUniqueId(entity.CreatorId);
				base.Velocity *= -1f;
				base.VxNew = -base.VxNew;
				base.VyNew = -base.VyNew;
				SoundEffectManager.PlaySound("Reflect");
				// A reflection clears react, while phased keeps whatever value it already had.
				this.react = false;
				Color = shieldUser.PlayerColor;
				CreatorId = entity.CreatorId;
				return;
			}
			if (entity.ID == 61)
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
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// Either CollisionTile or an overlap at the current position counts as being inside a
			// wall.
			if (this.CollisionTile || this.PlaceMeetingTiles(0, 0))
			{
				if (!this.react)
				{
					this.react = true;
				}
			}
			// phased becomes true only after the bullet has been inside a wall and come out. For
			// example, overlapping on one update sets react, and being clear on a later update
			// sets phased.
			if (this.react && !this.CollisionTile && !this.PlaceMeetingTiles(0, 0))
			{
				this.phased = true;
			}
		}

		public override void TileCollision(Extras tile)
		{
			base.TileCollision(tile);
			// Before phasing, every tile is ignored, which is what lets the bullet cross the first
			// wall.
			if (this.phased)
			{
				if (this.tileCollision)
				{
					if (tile.ricochet && tile.realAlpha > 0f)
					{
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
					return;
				}
				else if (tile.fragile)
				{
					ExtraTiles fragileTile = (ExtraTiles)tile;
					fragileTile.StartFragile((Player)EntityManager.GetEntityWithUniqueId(CreatorId));
					if (tile.solid)
					{
						this.DropBullet();
						this.HitAnimation();
						base.VxNew = 0;
						base.VyNew = 0;
						this.Velocity = Vector2.Zero;
						this.IsActive = false;
					}
				}
				
			}
		}

		private bool phased;

		private bool react;
	}
}
