/*
 * Runs a lava strip along the bottom of the screen that knocks back players who touch it, bounces
 * bullet pickups upward and periodically rises and sinks during a round. Update handles the
 * contact effects, emits glow particles along the surface and moves the lava between its resting
 * height and a randomly chosen raised height. It calls ActivateLava to switch direction, which
 * also reports the new height through RaiseLava. Update also advances ten independent animation
 * counters that Draw uses to render ten side-by-side sprite tiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;
using GalriTro.Tools;
using static GalriTro.Tools.Particle;
using Steamworks;

namespace GalriTro
{
	class Lava : Entity
	{
		Random rand;

		public bool rising;

		float[] timeSinceLastFrame;
		int[] millisecondsPerFrame;
		int[] currentFrame;

		public float timeSinceRise;
		public int randomY;

		public Action<short> RaiseLava;

		/// <summary>
		/// The collision rectangle's top sits 6 pixels below the sprite position, and Update
		/// rebuilds it as Position.Y + 6 each time the lava moves. Each of the ten tiles gets its
		/// own frame period of 350 to 450 ms, so neighbouring tiles animate out of step.
		/// </summary>
		public Lava() : base("Lava", new Vector2(0, Game1.StandardScreenSize.Y - 12), 0.9f, new Rectangle(0, Game1.StandardScreenSize.Y - 6, Game1.StandardScreenSize.X, 180))
		{
			ID = 46;

			rand = new Random(DateTime.Now.Ticks.GetHashCode());

			timeSinceLastFrame = new float[10];
			millisecondsPerFrame = new int[10];
			currentFrame = new int[10];

			for (int i = 0; i < timeSinceLastFrame.Length; i++)
			{
				millisecondsPerFrame[i] = rand.Next(350, 451);
			}
		}

		public override void Update(GameTime gameTime)
		{
			foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
			{
				// Players already in Knockback or Dead are skipped, so a player standing in the
				// lava is only hit once until they leave that state.
				if (player != null && player.PlayerState != Player.State.Knockback && player.PlayerState != Player.State.Dead && CollisionRectangle.Intersects(player.CollisionRectangle))
				{
					player.SwitchState(Player.State.Knockback);

					if (GameSettings.Gamemode == Mode.Deathmatch || GameSettings.Gamemode == Mode.NoChill)
					{
						// Kills is floored at zero, so a player with 0 kills stays at 0.
						player.Kills = Math.Max(player.Kills - 1, 0);
						player.GotKilled?.Invoke(player);
					}
				}
			}

			foreach (BulletPickup pickup in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
			{
				// Pickups only bounce while the lava's top is within 24 pixels of the screen
				// bottom, which is at most 12 pixels above the resting height.
				if (pickup != null && pickup.CollisionRectangle.Intersects(CollisionRectangle) && Position.Y >= Game1.StandardScreenSize.Y - 24)
				{
					if (pickup.Velocity.X == 0)
					{
						// rand.Next(0, 2) yields 0 or 1, and subtracting 0.5 gives -0.5 or 0.5, so
						// Math.Sign picks -1 or 1. This gives a still pickup a random horizontal
						// direction before the launch below.
						pickup.Velocity = new Vector2(Math.Sign(rand.Next(0, 2) - 0.5f), pickup.Velocity.Y);
					}
					pickup.Velocity = new Vector2(Math.Sign(pickup.Velocity.X) * 2, -6);
				}
			}

			ParticleSystem.Emitter(new Rectangle(0, CollisionRectangle.Y, Game1.StandardScreenSize.X, 1), new Color(237, 154, 38), new Color(235, 105, 30), 0.2f, 3000, 270, 1, 0, 0.3f, 0.1f, 1.005f, 1000, 1, 1, 0.9f, "ParticleGlow", ParticleEffect.FadeOut, ParticleSystem.Positioning.Random, false, 1);

			if (GameController.CountdownTimer != null)
			{
				// During the new-round or countdown phase the lava sinks quickly to rest and the
				// rise clock is held at zero.
				if (GameController.NewRoundTimer.ElapsedTime > 0 || GameController.CountdownTimer.ElapsedTime > 0)
				{
					rising = false;

					timeSinceRise = 0;

					Position.Y = Math.Min(Game1.StandardScreenSize.Y - 12, Position.Y + (float)(1.5 * (Game1.Delta / Game1.TimeScale)));
					CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y + 6, CollisionRectangle.Width, CollisionRectangle.Height);
				}
				else
				{
					timeSinceRise += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

					if (!rising)
					{
						if(Position.Y != Game1.StandardScreenSize.Y - 12)
						{
							Game1.ShakeViewport(1, 2);
						}

						Position.Y = Math.Min(Game1.StandardScreenSize.Y - 12, Position.Y + (float)(0.20f * (Game1.Delta / Game1.TimeScale)));
						CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y + 6, CollisionRectangle.Width, CollisionRectangle.Height);

						// NextDouble() * 0.3 is below 0.3, so a rise is impossible until
						// timeSinceRise passes 20000 ms. For example, at 40000 ms the threshold is
						// 0.15, giving about a 50% chance on each update.
						if (rand.NextDouble() * 0.3f > (6000 / timeSinceRise))
						{
							ActivateLava(true);
						}
					}
					else
					{
						if (Position.Y != Game1.StandardScreenSize.Y - 36 - randomY)
						{
							Game1.ShakeViewport(1, 2);
						}

						Position.Y = Math.Max(Game1.StandardScreenSize.Y - 36 - randomY, Position.Y - (float)(0.20f * (Game1.Delta / Game1.TimeScale)));
						CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y + 6, CollisionRectangle.Width, CollisionRectangle.Height);

						// The same check with 0.5 and 12000 means the lava stays raised for at
						// least 24000 ms. At 48000 ms the threshold is 0.25, again about 50% per
						// update.
						if (rand.NextDouble() * 0.5 > (12000 / timeSinceRise))
						{
							ActivateLava(false);
						}
					}
				}
			}
			else
			{
				timeSinceRise = 0;
			}

			// After a tile's counter exceeds its period it is reset to zero and the tile advances
			// one frame, wrapping to 0 at TotalFrames.
			for(int i = 0; i < millisecondsPerFrame.Length; i++)
			{
				timeSinceLastFrame[i] += gameTime.ElapsedGameTime.Milliseconds;
				if (timeSinceLastFrame[i] > millisecondsPerFrame[i])
				{
					timeSinceLastFrame[i] -= millisecondsPerFrame[i];

					currentFrame[i]++;
					timeSinceLastFrame[i] = 0;
					if (currentFrame[i] == TotalFrames)
					{
						currentFrame[i] = 0;
					}
				}
			}
		}

		public void ActivateLava(bool raise)
		{
			// Only a lobby leader, or a game outside any lobby, changes the lava state, so in a
			// lobby the other clients do nothing here.
			if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
			{
				if (!raise)
				{
					rising = false;
					timeSinceRise = 0;

					RaiseLava?.Invoke(0);
				}
				else
				{
					rising = true;
					timeSinceRise = 0;
					// rand.Next(1, 3) returns 1 or 2, so randomY is 16 or 32. That puts the raised
					// target at 52 or 68 pixels above the screen bottom.
					randomY = 16 * rand.Next(1, 3);

					RaiseLava?.Invoke((short)randomY);
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			for (int i = 0; i < 10; i++)
			{
				// Tile i is offset by i frames and wrapped into range. For example, with
				// TotalFrames 4, tile 3 at currentFrame 2 shows frame 1.
				var frame = currentFrame[i] + i;
				while (frame >= TotalFrames) frame -= TotalFrames;

				var width = Sprite.Width;
				var height = Sprite.Height;
				// The frame index is converted to a sprite-sheet cell. With 3 columns, frame 4 is
				// row 1, column 1.
				var row = (int)((float)frame / Sprite.Columns);
				var column = frame % Sprite.Columns;

				var sourceRectangle = new Rectangle(width * column, height * row, width, height);

				spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + i * Sprite.Width, Position.Y), sourceRectangle, Color.White * Alpha, Rotation, Sprite.Origin, 1f, SpriteEffect, Layer);
			}
		}
	}
}
