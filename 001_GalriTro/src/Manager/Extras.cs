using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Time;
using GalriTro.Tools;

namespace GalriTro.Manager
{
	/// <summary>
	/// The base of the extra tiles: spikes, water, smash and fragile platforms, sticky walls, jump boosts and the like.
	/// It holds their flags and state and does what the tiles do on their own: moving (smash), breaking and coming back (fragile),
	/// springing back after a hit, and drawing with the blood that splattered on them.
	/// </summary>
	class Extras : Tiles
	{
		/// <summary>
		/// One generator shared by every tile, used only for the sideways jitter of a shaking
		/// fragile tile.
		/// </summary>
		private static readonly Random random = new Random();

		protected int width = 16, height = 16;

		public override int Width { get { return width; } set { width = value; } }
		public override int Height { get { return height; } set { height = value; } }

		public short uniqueID;

		public bool slippery, ricochet, water, jumpBoost, sticky, fragile, spike, smash;
		public int spikeDir;
		public int index;
		public Texture2D smashTexture;

		/// <summary>
		/// Scale of the tile, springs back to one after a hit or a jump.
		/// </summary>
		public Vector2 Scale = Vector2.One;
		public float realScale = 1;

		/// <summary>
		/// Alpha of the blood drawn on the tile.
		/// </summary>
		public float Alpha = 1;
		/// <summary>
		/// The alpha the tile is given.
		/// </summary>
		public float alpha = 1;
		/// <summary>
		/// The alpha the tile is drawn with: zero while a fragile tile is broken.
		/// </summary>
		public float realAlpha = 1;
		public float originalAlpha = 1;

		public Color color = Color.White;

		public RenderTarget2D RenderTarget;
		public AlphaTestEffect AlphaTest;

		// smash platforms
		public Vector2 velocity;
		public Vector2 lastPosition;
		public bool canCharge = true;
		public Action<short, sbyte> SmashTriggered;

		// fragile platforms
		public bool wasSolid;
		public bool fallingApart;
		public Timer shakeTimer;
		public Timer respawnTimer;
		public Portal portal;
		public Action<short> FragileTriggered;

		public virtual void Update(GameTime gameTime)
		{
			// Scale moves back toward one by 0.1 per update, so a squash to 0.7 is gone after
			// three updates.
			Scale.X = Scripts.Approach(Scale.X, 1, 0.1f);
			Scale.Y = Scripts.Approach(Scale.Y, 1, 0.1f);

			if (smash && velocity != Vector2.Zero)
				MoveSmash();

			if (fragile)
			{
				// The shake timer is stopped before the tile is removed, so an elapsed timer
				// breaks the tile once and not on every following update.
				if (fallingApart && shakeTimer.Elapsed)
				{
					shakeTimer.Stop();
					RemoveTile();
					ParticleSystem.Emitter(collisionRectangle, color, color, 0.1f, 1000, 90, 1, 0, 1, 0, 1.01f, 200, 1, 1, layer, "Pixel", Particle.ParticleEffect.FadeOut, ParticleSystem.Positioning.Random, false, originalAlpha);
				}

				// The tile only comes back when no player stands in its rectangle; until then
				// respawnTimer stays elapsed and this is tested again each update.
				if (respawnTimer.Elapsed && Scripts.PlaceMeetingPosition(collisionRectangle.X, collisionRectangle.Y, collisionRectangle.Width, collisionRectangle.Height, EntityManager.GetEntitiesWithId((int)EntityID.Player), GetHashCode()) == false)
				{
					respawnTimer.Stop();
					solid = wasSolid;
					realAlpha = originalAlpha;
					// Growing from zero at 0.1 per update, the returned tile is full size after
					// ten updates.
					realScale = 0;
				}

				realScale = Scripts.Approach(realScale, 1, 0.1f);
			}
		}

		/// <summary>
		/// Moves a smash platform pixel by pixel until it meets a tile or a player, then it can be charged again.
		/// </summary>
		private void MoveSmash()
		{
			// Speed grows by a factor of 1.1 per unit of Delta and is capped at 8; from a length
			// of 1 at Delta 1 it reaches the cap on the 22nd update (1.1^22 ≈ 8.14).
			velocity *= (float)Math.Pow(1.1, Game1.Delta);
			if (velocity.Length() > 8)
				velocity = Vector2.Normalize(velocity) * 8;

			lastPosition = Position;
			// The distance is walked one pixel at a time so the platform stops flush against what
			// it meets; at length 8 and Delta 1 that is eight steps.
			int steps = (int)Math.Round(velocity.Length() * Game1.Delta);
			// a direction that came over the network as an angle is off the axis by a hair: round it back
			int x = Math.Sign(Math.Round(velocity.X)), y = Math.Sign(Math.Round(velocity.Y));

			for (int i = 0; i < steps; i++)
			{
				Rectangle next = new Rectangle(collisionRectangle.X + x, collisionRectangle.Y + y, collisionRectangle.Width, collisionRectangle.Height);
				// The next position is tested before moving, so the platform never overlaps a tile
				// or a player.
				if (PlaceMeetingTiles(x, y) || Scripts.PlaceMeetingPosition(next.X, next.Y, next.Width, next.Height, EntityManager.GetEntitiesWithId((int)EntityID.Player), GetHashCode()))
				{
					velocity = Vector2.Zero;
					canCharge = true;
					return;
				}

				Position += new Vector2(x, y);
				// The rectangle moves with Position, since PlaceMeetingTiles and the next step
				// read it.
				collisionRectangle = next;
			}
		}

		/// <summary>
		/// Shakes a fragile tile, which breaks when the shake is over.
		/// </summary>
		public void StartFragile(Player player)
		{
			// Only a solid fragile tile that is not already shaking starts to shake, so repeated
			// contact does not restart the timer.
			if (!fragile || fallingApart || !solid)
				return;

			fallingApart = true;
			shakeTimer.Start();

			// Only a player whose exact type is ClientPeer raises FragileTriggered; a subclass of
			// ClientPeer does not.
			if (player != null && player.GetType() == typeof(ClientPeer))
				FragileTriggered?.Invoke(uniqueID);
		}

		/// <summary>
		/// Breaks a fragile tile at once; it comes back after a while.
		/// </summary>
		public void RemoveTile()
		{
			fallingApart = false;
			solid = false;
			realAlpha = 0;
			respawnTimer.Start();

			if (portal != null)
				portal.disapear = true;
			portal = null;
		}

		/// <summary>
		/// True when an other solid tile is at the offset.
		/// </summary>
		public bool PlaceMeetingTiles(int xOffset, int yOffset)
		{
			Rectangle rectangle = new Rectangle(collisionRectangle.X + xOffset, collisionRectangle.Y + yOffset, collisionRectangle.Width, collisionRectangle.Height);

			foreach (CollisionTiles tile in Map.CollisionTiles)
				if (tile.solid && rectangle.Intersects(tile.collisionRectangle))
					return true;

			// The tile itself is skipped, as it always meets its own rectangle at a zero offset.
			foreach (ExtraTiles tile in Map.ExtraTiles)
				if (tile != this && tile.solid && rectangle.Intersects(tile.collisionRectangle))
					return true;

			// Leaving the standard screen area counts as a hit, so a smash platform stops at the
			// screen edge.
			return rectangle.Left < 0 || rectangle.Top < 0 || rectangle.Right > Game1.StandardScreenSize.X || rectangle.Bottom > Game1.StandardScreenSize.Y;
		}

		/// <summary>
		/// True when an other water tile is at the offset.
		/// </summary>
		public bool InstanceMeetingWater(int xOffset, int yOffset)
		{
			Rectangle rectangle = new Rectangle(collisionRectangle.X + xOffset, collisionRectangle.Y + yOffset, collisionRectangle.Width, collisionRectangle.Height);

			foreach (ExtraTiles tile in Map.ExtraTiles)
				if (tile != this && tile.water && rectangle.Intersects(tile.collisionRectangle))
					return true;

			return false;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (texture == null || realAlpha <= 0)
				return;

			// Drawing about the centre makes Scale squash the tile around its middle; adding
			// origin to Position keeps the unscaled tile at Position.
			Vector2 origin = new Vector2(Width / 2f, Height / 2f);
			Rectangle? source = null;
			Texture2D drawn = smashTexture ?? texture;

			// With a 128 wide sheet and 16 wide tiles there are 8 per row, so tileID 19 on row 2
			// is column 3, source (48, 32).
			if (smashTexture == null && width <= 16)
				source = new Rectangle(Width * (tileID - row * (texture.Width / Width)), row * Height, Width, Height);

			// The upper bound of Next is exclusive, so the jitter is -1, 0 or 1 pixel on x.
			Vector2 shake = fallingApart ? new Vector2(random.Next(-1, 2), 0) : Vector2.Zero;

			spriteBatch.Draw(drawn, Position + origin + shake, source, Color.White * realAlpha, 0f, origin, Scale * realScale, SpriteEffects.None, layer);
		}

		/// <summary>
		/// Draws the blood that splattered on the tile.
		/// </summary>
		public void DrawTarget(SpriteBatch spriteBatch)
		{
			if (RenderTarget != null && realAlpha > 0)
			{
				Vector2 origin = new Vector2(Width / 2f, Height / 2f);
				spriteBatch.Draw(RenderTarget, Position + origin, null, Color.White, 0f, origin, Scale * realScale, SpriteEffects.None, layer + 0.001f);
			}
		}

		/// <summary>
		/// Puts the blood on the tile: into its own render target where it has one, else onto the current target.
		/// </summary>
		public override void DrawToTarget(SpriteBatch spriteBatch)
		{
			if (RenderTarget == null)
			{
				if (smashTexture != null)
					spriteBatch.Draw(smashTexture, Position, Color.White);
				else
					base.DrawToTarget(spriteBatch);
				return;
			}

			if (realAlpha <= 0)
				return;

			// The bound targets are saved and put back, so the caller keeps drawing where it drew
			// before.
			RenderTargetBinding[] targets = Game1.Graphics.GraphicsDevice.GetRenderTargets();
			Game1.Graphics.GraphicsDevice.SetRenderTarget(RenderTarget);
			ParticleSystem.DrawToTarget(spriteBatch, Position, AlphaTest, null, Alpha);
			Game1.Graphics.GraphicsDevice.SetRenderTargets(targets);
		}

		public virtual void Dispose()
		{
			RenderTarget?.Dispose();
			AlphaTest?.Dispose();
			shakeTimer?.Dispose();
			respawnTimer?.Dispose();
		}
	}
}
