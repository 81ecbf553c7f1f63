/*
 * Implements a sticky bomb. The first non-dashing player it hits carries it, which starts a timer,
 * and the bomb then follows that player's centre until the timer elapses or the carrier is knocked
 * back or dies. Explode pushes away or kills the other players within 64 units, starts fragile
 * tiles breaking in that radius and spawns an Explosion. Before it sticks, portals teleport it,
 * any other entity sets off a harmless blast, and tiles bounce it or detonate it. Once attached,
 * only its particles are drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Time;

namespace GalriTro.Tools
{
	internal class ExplosiveProjectile : Projectile
	{
		public ExplosiveProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId) : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, new Color(52, 36, 64, 255))
		{
			this.ID = 27;
			this.explodeTimer = new Timer(1500.0);
		}

		public override void Dispose()
		{
			base.Dispose();
			this.explodeTimer.Dispose();
		}

		public override void EntityCollision(Entity entity)
		{
			// Only an unattached bomb reacts. After target is set, every collision is ignored.
			if (this.target == null)
			{
				if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
				{
					Player player = (Player)entity;
					if (player.PlayerState != Player.State.Dashing)
					{
						this.target = (Player)entity;
						// The +8 offsets place the bomb at the player's centre, the same point
						// Explode measures distances to.
						this.Position.X = this.target.Position.X + 8f;
						this.Position.Y = this.target.Position.Y + 8f;
						this.explodeTimer.Start();
						// The carrier is shoved with half the bomb's velocity, so (10, 0) gives
						// (5, 0).
						this.target.Knockback = this.Velocity * 0.5f;
						return;
					}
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
					// Any other entity sets off a non-lethal blast. This line does not deactivate
					// the bomb.
					this.Explode(false);
				}
				base.EntityCollision(entity);
			}
		}

		/// <summary>
		/// With kill false, each nearby player other than the creator and the target gets knockback
		/// of 14, scaled down linearly with distance. At 32 units that is 14 × (1 − 32/64) = 7
		/// along the line from the bomb. With kill true, outside slow motion, those same players
		/// are knocked out and credited to the creator instead.
		/// </summary>
		private void Explode(bool kill)
		{
			int killCount = 0;

			Player projectileCreator = (Player)EntityManager.GetEntityWithUniqueId(base.CreatorId);

			// Only entities with the player ID are searched, and the creator is skipped.
			foreach (Player victim in EntityManager.GetEntitiesWithId((int)EntityID.Player))
			{
				if (victim != null && victim.UniqueId != base.CreatorId)
				{
					float length = Vector2.Distance(this.Position, new Vector2(victim.Position.X + 8f, victim.Position.Y + 8f));
					if (length < 64f)
					{
						float angle = (float)Math.Atan2(victim.Position.Y + 8f - this.Position.Y, victim.Position.X + 8f - this.Position.X);
						if (!kill)
						{
							if (victim != this.target)
							{
								victim.Knockback = new Vector2((float)(Math.Cos(angle) * 14.0 * (1.0 - length / 64.0)), (float)(Math.Sin(angle) * 14.0 * (1.0 - length / 64.0)));
							}
						}
						else if (!GameController.SlowMotion && victim != this.target)
						{
							if (projectileCreator != null && GameSettings.Gamemode != Mode.LastManStanding && GameSettings.Gamemode == Mode.NoChill)
							{
								projectileCreator.VelocityMax += new Vector2(0.25f, 0f);
							}

							if (projectileCreator != null)
								projectileCreator.Kills++;
							killCount++;
							victim.SwitchState(Player.State.Knockback);
							if (projectileCreator != null)
								victim.GotKilled?.Invoke(projectileCreator);
						}
					}
				}
			}

			// Fragile tiles are measured from their centres and start breaking inside the same
			// 64-unit radius.
			foreach (ExtraTiles extra in Map.ExtraTiles)
			{
				if (extra.fragile)
				{
					float distance = Vector2.Distance(this.Position, new Vector2(extra.Position.X + 8f, extra.Position.Y + 8f));
					if (distance < 64f)
					{
						extra.StartFragile((Player)EntityManager.GetEntityWithUniqueId(CreatorId));
					}
				}
			}

			// The Steam stat flag is set only when this blast killed at least one player.
			if (killCount > 0 && Game1.IsSteamRunning)
			{
				Game1.StatsAndAchievements.bomb = true;
			}

			EntityManager.AddEntity(new Explosion(this.Position));
		}

		public override void TileCollision(Extras tile)
		{
			base.TileCollision(tile);
			// Ricochet tiles bounce the bomb. Any other tile stops it and sets off a non-lethal
			// blast where it landed.
			if (this.tileCollision)
			{
				if (tile.ricochet && tile.realAlpha > 0f)
				{
					this.HitAnimation();
					this.Velocity *= -1f;
					base.VxNew = -base.VxNew;
					base.VyNew = -base.VyNew;
					return;
				}
				this.DropBullet();
				this.HitAnimation();
				base.VxNew = 0;
				base.VyNew = 0;
				this.Velocity = Vector2.Zero;
				this.IsActive = false;
				this.Explode(false);
			}
		}

		public override void Update(GameTime gameTime)
		{
			// While unattached, the bomb moves like an ordinary projectile.
			if (this.target == null)
			{
				base.Update(gameTime);
				return;
			}

			this.Position.X = this.target.Position.X + 8f;
			this.Position.Y = this.target.Position.Y + 8f;

			if (this.explodeTimer.Elapsed)
			{
				this.Explode(false);
				this.IsActive = false;
			}
			// Knockback or death of the carrier sets off the lethal blast, which kills the other
			// players nearby.
			if (this.target.PlayerState == Player.State.Knockback || this.target.PlayerState == Player.State.Dead)
			{
				this.Explode(true);
				this.IsActive = false;
			}
			ParticleSystem.ImplosionEmitter(this.target, 1.5f, new Color(71, 255, 215), new Color(71, 139, 255), 40, 1.025f, base.Layer, 1, 1);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (this.target == null)
			{
				base.Draw(spriteBatch);
			}
		}

		/// <summary>
		/// Only marks the bomb as dropped and does not call the base method.
		/// </summary>
		public override void DropBullet()
		{
			if (!this.HasDropped)
			{
				this.HasDropped = true;
			}
		}

		/// <summary>
		/// The player carrying the bomb; null until it sticks.
		/// </summary>
		public Player target;

		private Timer explodeTimer;
	}
}
