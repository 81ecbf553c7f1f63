/*
 * Builds one extra tile from a tile index into a sprite sheet, deciding its collision box, draw
 * layer, opacity and gameplay flags such as solid, one-way, spike, water, sticky, jump boost,
 * ricochet, fragile and smash. When the sheet is "ExtraTiles", the tile ID alone selects all of
 * these, and most of the optional parameters are ignored; for any other sheet, the parameters are
 * copied in. Many branches allocate a small render target, and the final block draws the tile's
 * sprite into it once through a stencil-writing alpha-test pass. Fragile tiles also get two
 * timers, and the final solidity and opacity are recorded after every branch has run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Time;

namespace GalriTro.Manager
{
	class ExtraTiles : Extras
	{
		/// <summary>
		/// The optional parameters are read only when textureName is not "ExtraTiles";
		/// collisionRect is relative to newPosition, and offsetX shifts both the box and the drawn
		/// position.
		/// </summary>
		public ExtraTiles(Vector2 newPosition, int tileID, string textureName = "ExtraTiles", bool solid = false, bool slippery = false,
			bool oneway = false, float layer = 1 / 10f, Rectangle collisionRect = default(Rectangle),
			bool splashColor = false, int offsetX = 0, bool ricochet = false, bool water = false, bool jumpBoost = false,
			bool sticky = false, bool fragile = false, bool spike = false, int spikeDir = 0, float alpha = 1, bool smash = false,
			Texture2D smashTexture = null, int index = 0)
		{
			width = 16; height = 16;
			this.tileID = tileID;
			texture = SpriteManager.GetSprite(textureName).Texture;
			// Relies on width being set first: tileID divided by the column count (texture width /
			// 16), in integer division; e.g. a 128-pixel-wide sheet has 8 columns, so tile 19 lies
			// on row 2.
			row = (int)Math.Floor((float)(tileID / (texture.Width / Width)));
			Position = newPosition;
			Scale = new Vector2(1, 1);
			Alpha = 1;
			realAlpha = 1;
			realScale = 1;
			// Local flag deciding whether the sprite is drawn into RenderTarget at the end; a
			// branch can allocate a target without setting it, leaving that target only cleared to
			// transparent.
			bool renderTarget = false;
			lastPosition = newPosition;

			if (textureName == "ExtraTiles")
			{
				if (tileID == 60)
				{
					// Height - 6 gives a 16x10 box along the top of the tile.
					collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height - 6);
					this.solid = true;
					this.oneway = true;
					this.layer = 1 / 2f;
					this.fragile = true;
					this.alpha = 0.7f;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
					renderTarget = true;
					color = new Color(64, 8, 36);
				}
				else if (tileID == 59)
				{
					this.solid = true;
					collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height);
					this.layer = 9f / 20f;
					Alpha = 7f / 10f;
					renderTarget = false;
					// The target is allocated while the flag stays false, so it is only cleared.
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
					this.slippery = true;
				}
				else if (tileID > 54 && tileID < 59)
				{
					this.solid = false;
					collisionRectangle = Rectangle.Empty;
					this.layer = 1 / 10f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID == 32 || tileID == 36 || tileID == 37 || tileID == 42 ||
						 tileID == 43 || tileID == 48 || tileID == 49 || tileID == 54)
				{
					this.solid = false;
					collisionRectangle = Rectangle.Empty;
					if (tileID == 36 || tileID == 37)
					{
						// Tiles 36 and 37 become one-way solids whose box is just the top 3 pixel
						// rows.
						collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, 16, 3);
						this.oneway = true;
						this.solid = true;
					}
					this.layer = 1 / 10f;
					Alpha = 0.8f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID == 24 || tileID == 30)
				{
					this.solid = false;
					collisionRectangle = Rectangle.Empty;
					if (tileID == 30)
					{
						// Tile 30 stays non-solid but still gets a full 16x16 box, while tile 24
						// has none.
						collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, 16, 16);
					}
					this.layer = 1 / 10f;
					Alpha = 0.7f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if ((tileID > 37 && tileID < 42) ||
					(tileID > 43 && tileID < 48) ||
					(tileID > 49 && tileID < 54))
				{
					this.solid = false;
					collisionRectangle = Rectangle.Empty;
					this.layer = 0.55f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if ((tileID > 26 && tileID < 30) ||
					tileID == 33 || tileID == 34 || tileID == 35 ||
					(tileID > 60 && tileID < 69))
				{
					this.solid = false;
					collisionRectangle = Rectangle.Empty;
					this.layer = 7 / 10f;
					Alpha = 0.7f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID > 18 && tileID < 24)
				{
					// Tiles 19 to 22 give a jump boost and 23 ricochets; unlike most branches, the
					// sprite is not drawn into this target.
					if (tileID == 23)
						this.ricochet = true;
					else
						this.jumpBoost = true;
					this.solid = true;
					collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height);
					this.layer = 0.7f;
					Alpha = 0.7f;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID > 13 && tileID < 19)
				{
					// Same split as tiles 19 to 23, but on a lower layer: 15 to 18 boost, 14
					// ricochets.
					if (tileID == 14)
						this.ricochet = true;
					else
						this.jumpBoost = true;
					this.solid = true;
					collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height);
					this.layer = 0.4f;
					Alpha = 0.7f;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID == 4)
				{
					this.solid = false;
					// The water box skips the top 4 pixels, covering the bottom 12 rows.
					this.collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y + 4, Width, 12);
					this.layer = 0.7f;
					this.water = true;
					this.realAlpha = 0.5f;
					this.color = new Color(134, 173, 244);
				}
				else if (tileID > 7 && tileID < 14)
				{
					// Tiles 8 to 10 are drawn 2 pixels right and 11 to 13 two pixels left, but the
					// collision box below still uses the unshifted newPosition.
					if (tileID < 11)
						this.Position += new Vector2(2, 0);
					else
						this.Position -= new Vector2(2, 0);
					this.solid = false;
					this.sticky = true;
					this.collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height);
					this.layer = 0.7f;
					Alpha = 0.14f;
					realAlpha = 0.7f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID < 4 || tileID == 31 || 
					tileID == 25 || tileID == 26)
				{
					this.spike = true;
					// Tile 0 passes the range test without matching any case, so this branch does
					// not assign its spikeDir.
					if (tileID == 1 || tileID == 25)
					{
						this.spikeDir = 2;
					}
					else if (tileID == 2 || tileID == 26)
					{
						this.spikeDir = 1;
					}
					else if (tileID == 3 || tileID == 31)
					{
						this.spikeDir = 3;
					}
					// Trims 4 pixels off the side away from the spike; e.g. at (100,50), spikeDir
					// 3 gives (104,50,12,16), spikeDir 1 gives (100,50,12,16) and spikeDir 2 gives
					// (100,50,16,12).
					this.collisionRectangle = new Rectangle((int)newPosition.X + (this.spikeDir == 3 ? 4 : 0), (int)newPosition.Y, Width - ((this.spikeDir == 1 || this.spikeDir == 3) ? 4 : 0), Height - (this.spikeDir == 2 ? 4 : 0));
					this.layer = 0.7f;
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16, 16, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else if (tileID == 6 || tileID == 7)
				{
					// Tiles 6 and 7 swap to a separate 32x32 texture, so the row computed earlier
					// is not used when drawing; width > 16 makes the final draw take the whole
					// texture.
					if (tileID == 6)
					{
						texture = SpriteManager.GetSprite("MovingPlatform2").Texture;
						this.index = 0;
					}
					else
					{
						texture = SpriteManager.GetSprite("MovingPlatform").Texture;
						this.index = 1;
					}
					width = 32;
					height = 32;
					this.solid = true;
					this.smash = true;
					this.collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, 32, 32);
					renderTarget = true;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 32, 32, false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				else
				{
					// Any remaining ID (e.g. 5) gets no collision box and no render target.
					this.solid = false;
					this.collisionRectangle = Rectangle.Empty;
					this.layer = 1 / 10f;
				}
			}
			else
			{
				this.solid = solid;
				this.slippery = slippery;
				this.oneway = oneway;
				this.layer = layer;
				this.ricochet = ricochet;
				this.water = water;
				this.jumpBoost = jumpBoost;
				this.sticky = sticky;
				this.fragile = fragile;
				this.spike = spike;
				this.spikeDir = spikeDir;
				this.alpha = alpha;
				this.smash = smash;
				this.smashTexture = smashTexture;
				this.index = index;
				this.realAlpha = alpha;
				// A smash texture overrides the 16x16 size, which changes Width and Height for the
				// averaging and drawing below.
				if (smashTexture != null)
				{
					width = smashTexture.Width;
					height = smashTexture.Height;
				}
				if (fragile || water)
				{
					// Averages the colour of the tile's non-transparent pixels; e.g. opaque pixels
					// (200,100,0) and (100,50,50) give (150,75,25). The column is tileID minus row
					// times the column count.
					Color[] colorData = new Color[Width * Height];
					texture.GetData<Color>(0, new Rectangle(Width * (this.tileID - (row * (texture.Width / Width))), row * Height, Width, Height), colorData, 0, colorData.Length);
					int R = 0;
					int G = 0;
					int B = 0;
					int total = 0;
					for (int i = 0; i < colorData.Length; i++)
					{
						if (colorData[i].A > 0)
						{
							R += colorData[i].R;
							G += colorData[i].G;
							B += colorData[i].B;
							total++;
						}
					}
					color = new Color(R / total, G / total, B / total);
				}
				// e.g. position (32,48), offsetX 2 and collisionRect (0,4,16,12) give
				// (34,52,16,12); the default rect yields a zero-size box at the offset position.
				this.collisionRectangle = new Rectangle((int)newPosition.X + offsetX + collisionRect.X, (int)newPosition.Y + collisionRect.Y, collisionRect.Width, collisionRect.Height);
				this.Position += new Vector2(offsetX, 0);
				if (splashColor)
				{
					renderTarget = true;
					// Splash tiles show at a fifth of their real opacity; the target doubles to
					// 32x32 when a smash texture is present, matching its drawing size.
					Alpha = realAlpha * 0.2f;
					RenderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, 16 * (smashTexture != null ? 2 : 1), 16 * (smashTexture != null ? 2 : 1), false, SurfaceFormat.Vector4, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
			}
			if (this.fragile)
			{
				// Set for either path, so both tile 60 and a fragile parameter get the timers.
				shakeTimer = new Timer(650);
				respawnTimer = new Timer(5000);
			}
			// Recorded last so these reflect whatever the chosen branch set.
			this.wasSolid = this.solid;
			originalAlpha = this.realAlpha;

			if (RenderTarget != null)
			{
				// Switching targets and clearing to transparent happen whenever a target exists,
				// even when nothing is drawn into it.
				Game1.Graphics.GraphicsDevice.SetRenderTarget(RenderTarget);
				Game1.Graphics.GraphicsDevice.Clear(Color.Transparent);
				if (renderTarget)
				{
					AlphaTest = new AlphaTestEffect(Game1.Graphics.GraphicsDevice) { Projection = Matrix.CreateOrthographicOffCenter(0, Width, Height, 0, 0, 1) };
					// Every pixel that passes the alpha test writes 1 into the stencil, with the
					// depth test off; the projection maps the target's pixel size onto clip space.
					DepthStencilState stencil = new DepthStencilState() { StencilEnable = true, StencilFunction = CompareFunction.Always, StencilPass = StencilOperation.Replace, ReferenceStencil = 1, DepthBufferEnable = false };
					Game1.spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, stencil, null, AlphaTest);
					if (smashTexture != null)
					{
						Game1.spriteBatch.Draw(smashTexture, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
					}
					else if (width > 16)
					{
						Game1.spriteBatch.Draw(texture, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
					}
					else
					{
						// Same source-cell arithmetic as the colour averaging, cutting the tile's
						// 16x16 cell from the sheet.
						Game1.spriteBatch.Draw(texture, Vector2.Zero, new Rectangle(Width * (this.tileID - (row * (texture.Width / Width))), row * Height, Width, Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
					}
					Game1.spriteBatch.End();
					stencil.Dispose();
				}
				// Returns drawing to the back buffer so the rest of the frame is not rendered into
				// this tile's target.
				Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
			}
		}
	}
}
