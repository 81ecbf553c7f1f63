/*
 * Implements a bullet its owner can steer. While the ability button is down, a stick push past 0.8
 * on either axis snaps the velocity to 10 along that axis and raises ChangedDirection. A player
 * hit knocks the victim back and credits the creator, and an entity with ID 2 reflects the bullet
 * and hands it to that entity's creator. A portal moves it to the creator's other live portal.
 * Tiles either bounce it or end it, and it also ends once destroyTimer elapses.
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
	internal class ControlledProjectile : Projectile
	{
		public ControlledProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color, int controllerIndex) : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
		{
			this.controllerIndex = controllerIndex;
			this.ID = 39;
			// The timer starts here, so the lifetime counts from the moment of firing, not from
			// the first update.
			this.destroyTimer = new Timer(5000.0);
			this.destroyTimer.Start();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (this.destroyTimer.Elapsed)
			{
				this.IsActive = false;
				this.DropBullet();
				this.HitAnimation();
			}
			// Both Pressed and IsPressed count, so steering works on the first frame of a press
			// and while the button is held. The Y check runs after the X check, so when both axes
			// pass 0.8 the bullet ends up moving vertically and ChangedDirection fires twice. For
			// example, XAxis 0.9 and YAxis -0.85 give (0, -10).
			if (Game1.Input[this.controllerIndex].ButtonStates["action_ability"] == InputState.Pressed || Game1.Input[this.controllerIndex].ButtonStates["action_ability"] == InputState.IsPressed)
			{
				if ((Math.Abs(Game1.Input[this.controllerIndex].XAxis) > 0.8f && Game1.Input[this.controllerIndex].XAxis != 0f))
				{
					this.Velocity = new Vector2(10 * Math.Sign(Game1.Input[this.controllerIndex].XAxis), 0f);
					this.ChangedDirection?.Invoke(this.Position, this.Velocity);
				}
				if ((Math.Abs(Game1.Input[this.controllerIndex].YAxis) > 0.8f && Game1.Input[this.controllerIndex].YAxis != 0f))
				{
					this.Velocity = new Vector2(0f, 10 * Math.Sign(Game1.Input[this.controllerIndex].YAxis));
					this.ChangedDirection?.Invoke(this.Position, this.Velocity);
				}
			}
		}

		public override void EntityCollision(Entity entity)
		{
			// Nothing counts during slow motion, and a dashing victim is untouched. This branch
			// does not return, so a player hit still reaches base.EntityCollision at the end.
			if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
			{
				if (!GameController.SlowMotion)
				{
					Player victim = (Player)entity;
					Player attacker = (Player)EntityManager.GetEntityWithUniqueId(this.CreatorId);

					// In NoChill mode each non-dashing hit raises the attacker's horizontal
					// VelocityMax by 0.25.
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
			// Velocity and both pending components flip sign, and the bullet adopts the entity's
			// creator and colour, so a later kill is credited to that player. Returning skips
			// base.EntityCollision.
			if (entity.ID == 2)
			{
				Player shieldUser = (Player)EntityManager.GetEntityWithUniqueId(entity.CreatorId);
				base.Velocity *= -1f;
				base.VxNew = -base.VxNew;
				base.VyNew = -base.VyNew;
				SoundEffectManager.PlaySound("Reflect");
				Color = shieldUser.PlayerColor;
				CreatorId = entity.CreatorId;
				return;
			}
			if (entity.ID == 61)
			{
				Portal portalEnter = (Portal)entity;
				if (!portalEnter.disapear)
				{
					// Looks for the other live portal of the same creator. If the exit faces
					// against the bullet's horizontal motion, the bullet turns around. It is then
					// placed at the exit, and both portals start disappearing.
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

		public override void TileCollision(Extras tile)
		{
			base.TileCollision(tile);
			// Only a ricochet tile with visible alpha bounces the bullet. A fragile tile starts
			// breaking, credited to the creator, and ends the bullet only if it is also solid. Any
			// other tile ends it.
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
				if (tile.fragile)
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
						return;
					}
				}

				else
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

		/// <summary>
		/// Under limited abilities the creator loses the ability. Otherwise the creator's ability
		/// timer restarts, with its interval taken from the ability's enum value. A missing creator
		/// skips both.
		/// </summary>
		public override void DropBullet()
		{
			Player projectileCreator = (Player)EntityManager.GetEntityWithUniqueId(CreatorId);

			if (projectileCreator != null && GameSettings.LimitedAbilities)
			{
				projectileCreator.PlayerAbility = Player.Ability.None;
				projectileCreator.AbilityIndex = -1;
			}
			else if (projectileCreator != null)
			{
				projectileCreator.abilityTimer.Start();
				projectileCreator.abilityTimer.Interval = (int)projectileCreator.PlayerAbility;
			}

			base.DropBullet();
		}

		private int controllerIndex;

		private Timer destroyTimer;

		/// <summary>
		/// Receives the bullet's position and new velocity each time steering changes its
		/// direction.
		/// </summary>
		public Action<Vector2, Vector2> ChangedDirection;
	}
}
