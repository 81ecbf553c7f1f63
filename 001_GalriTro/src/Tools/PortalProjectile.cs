/*
 * A projectile that turns back when it meets entity ID 2 or a visible ricochet tile. When it meets
 * entity ID 26 or any other solid tile, it spawns a Portal at its position facing its horizontal
 * direction, then stops and deactivates. Drawing adds wrapped copies near the screen edges and a
 * one-frame flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools;
internal class PortalProjectile : Projectile
{
    public PortalProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color)
        : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
    {
        ID = 60;

        Phaseable = true;
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        // Only exact values of 0, -90 or 180 degrees change the effect; any other rotation keeps
        // the previous SpriteEffect.
        if (MathHelper.ToDegrees(Rotation) == 0)
            SpriteEffect = SpriteEffects.None;
        else if (MathHelper.ToDegrees(Rotation) == -90)
            SpriteEffect = SpriteEffects.FlipHorizontally;
        else if (MathHelper.ToDegrees(Rotation) == 180)
            SpriteEffect = SpriteEffects.FlipVertically;
    }

    public override void EntityCollision(Entity entity)
    {
        if (entity.ID == 2)
        {
            // Velocity and both pending step components are reversed together so the next movement
            // step matches the new direction.
            Velocity *= -1;
            VxNew *= -1;
            VyNew *= -1;
            SoundEffectManager.PlaySound("Reflect");
        }
        else
        {
            if (entity.ID == 26)
            {
                int i = 0;
                // Nudges one pixel at a time along the movement signs until PlaceMeetingEntity
                // reports contact, so the portal sits against the entity. With VxNew 4 and VyNew
                // 0, the loop breaks once i reaches 5, after at most five moves.
                while (!PlaceMeetingEntity(Math.Sign(VxNew), Math.Sign(VyNew), entity))
                {
                    i++;

                    Position.X += Math.Sign(VxNew);
                    Position.Y += Math.Sign(VyNew);

                    // Rebuilds the box from the nudged Position and offsets so the next check uses
                    // the new place.
                    CollisionRectangle = new Rectangle((int)(Position.X - offsets.X), (int)(Position.Y - offsets.Y), CollisionRectangle.Width, CollisionRectangle.Height);

                    if (i > Math.Abs(VxNew) + Math.Abs(VyNew)) break;
                }

                DropBullet();
                HitAnimation();

                // Moving right, the portal is shifted 22 left and flipped horizontally, so X 100
                // gives 78. A zero Velocity.X counts as not moving right.
                Portal p = new Portal(new Vector2(Position.X - (Velocity.X > 0 ? 22 : 0), Position.Y), 0.55f, Color, Velocity.X > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, CreatorId);

                EntityManager.AddEntity(p);

                // Zeroing every motion value and deactivating stops the projectile after it has
                // produced its portal.
                VxNew = 0;
                VyNew = 0;
                Velocity = Vector2.Zero;
                IsActive = false;
            }
            else
            {
                base.EntityCollision(entity);
            }
        }
    }

    public override void TileCollision(Extras tile)
    {
        base.TileCollision(tile);

        // tileCollision is read after base.TileCollision runs, so the base call has to come first.
        if (tileCollision)
        {
            // A ricochet tile with realAlpha 0 does not reflect; it falls through to portal
            // creation.
            if (tile.ricochet && tile.realAlpha > 0)
            {
                HitAnimation();
                Velocity *= -1;
                VxNew *= -1;
                VyNew *= -1;
                SoundEffectManager.PlaySound("Reflect");
            }
            else
            {
                if (tile.fragile)
                {
                    Portal p = new Portal(new Vector2(Position.X - (Velocity.X > 0 ? 22 : 0), Position.Y), 0.55f, Color, Velocity.X > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, CreatorId);

                    EntityManager.AddEntity(p);
                    
                    // The cast needs every fragile tile to be an ExtraTiles, or it throws
                    // InvalidCastException; the tile keeps a reference to the portal it holds.
                    ExtraTiles XT = (ExtraTiles)tile;
                    XT.portal = p;

                    DropBullet();
                    HitAnimation();

                    VxNew = 0;
                    VyNew = 0;
                    Velocity = Vector2.Zero;
                    IsActive = false;
                }
                else
                {
                    DropBullet();
                    HitAnimation();
                    
                    EntityManager.AddEntity(new Portal(new Vector2(Position.X - (Velocity.X > 0 ? 22 : 0), Position.Y), 0.55f, Color, Velocity.X > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, CreatorId));
                    
                    VxNew = 0;
                    VyNew = 0;
                    Velocity = Vector2.Zero;
                    IsActive = false;
                }
            }
        }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
        if (flash)
        {
            Sprite sprite = SpriteManager.GetSprite("Flash");
            // Each channel moves 80% toward white, capped at 1, so a red of 0.5 becomes 0.9. The
            // flash is drawn 0.6 above the layer, then cleared so it shows for one frame.
            spriteBatch.Draw(sprite.Texture, Position, null, new Color(Math.Min(Color.ToVector3().X + .8f * (1 - Color.ToVector3().X), 1), Math.Min(Color.ToVector3().Y + .8f * (1 - Color.ToVector3().Y), 1), Math.Min(Color.ToVector3().Z + .8f * (1 - Color.ToVector3().Z), 1), 1) * Alpha, Rotation, sprite.Origin, 1, SpriteEffect, Layer + .6f);
            flash = false;
        }

        // Fix rendering when near the edges
        if (Position.X < 0)
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + Game1.StandardScreenSize.X, Position.Y), null, Color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);
        else if (Position.X + Sprite.Width > Game1.StandardScreenSize.X)
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X - Game1.StandardScreenSize.X, Position.Y), null, Color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);

        // Horizontal and vertical wrapping are checked independently, so near a corner two extra
        // copies are drawn, but no diagonal one.
        if (Position.Y < 0)
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X, Position.Y + Game1.StandardScreenSize.Y), null, Color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);
        else if (Position.Y + Sprite.Height > Game1.StandardScreenSize.Y)
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X, Position.Y - Game1.StandardScreenSize.Y), null, Color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);

        // Draw projectile
        spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, Color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);
    }

    /// <summary>
    /// Only sets HasDropped once and does not call base.DropBullet.
    /// </summary>
    public override void DropBullet()
    {
        if (!HasDropped)
        {
            HasDropped = true;
        }
    }
}
