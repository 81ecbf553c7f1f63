/*
 * A shield sits in front of its creator until a Time.Timer of 2500, started in the constructor,
 * elapses. Each update places it beside the creator on the side the player faces, flips the sprite
 * to match, and rebuilds a 3 by 16 collision box at the shield's front edge. The animation plays
 * once and holds its last frame. When the timer has elapsed or the creator is no longer found, the
 * shield deactivates and disposes its timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class Shield : Entity
    {
        private Color color;
        private int timeSinceLastFrame;
        public int playerIndex;

        public Shield(Vector2 position, float layer, int creatorId, Color color, int playerIndex) : base(
            "Shield", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 16))
        {
            this.color = color;
            this.playerIndex = playerIndex;
            CreatorId = creatorId;
            durabilityTimer = new Time.Timer(2500);
            durabilityTimer.Start();
            MillisecondsPerFrame = 40;
            SoundEffectManager.PlaySound("Shield");
            // ID 2 is the value BasicProjectile checks to reflect bullets off a shield.
            ID = 2;
        }

        private Time.Timer durabilityTimer;

        public override void Update(GameTime gameTime)
        {
            int width = Sprite.Width;

            var player = (Player)EntityManager.GetEntityWithUniqueId(CreatorId);
            if (player != null)
            {
                if (durabilityTimer.Elapsed)
                {
                    IsActive = false;
                    durabilityTimer.Stop();
                    durabilityTimer.Dispose();
                }

                if (player.Face > 0)
                {
                    SpriteEffect = SpriteEffects.None;
                }
                else if (player.Face < 0)
                {
                    SpriteEffect = SpriteEffects.FlipHorizontally;
                }

                // Face is multiplied by 8, so facing right (1) shifts the shield 8 pixels right
                // and facing left (-1) 8 pixels left, measured from the player's X plus 8 minus
                // half the shield width.
                Position.X = player.Position.X + 8 - width / 2f + 8 * player.Face;
                Position.Y = player.Position.Y;
                
            }
            else
            {
                durabilityTimer.Dispose();
                IsActive = false;
                
                if (player != null && player.GetType() == typeof(ClientPeer))
                {
                    ((ClientPeer)player).DestroyShield();
                }
            }

            // Facing right moves the box to the sprite's far side; with a sprite 16 wide it sits
            // 13 pixels right of Position.X.
            CollisionRectangle = new Rectangle((int)Position.X + ((player != null && player.Face > 0) ? 1 : 0) * (width - CollisionRectangle.Width), (int)Position.Y, CollisionRectangle.Width,
                CollisionRectangle.Height);

            timeSinceLastFrame += (int)(gameTime.ElapsedGameTime.Milliseconds * Game1.TimeScale);
            if (timeSinceLastFrame > MillisecondsPerFrame && MillisecondsPerFrame != 0)
            {
                // Frames stop advancing at the last one, so the shield holds it until it expires.
                if (CurrentFrame < TotalFrames - 1)
                {
                    timeSinceLastFrame -= MillisecondsPerFrame;
                    CurrentFrame++;
                    timeSinceLastFrame = 0;
                }
            }
            SourceRectangle = AnimationRectangle();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Drawn twice: a white layer at full alpha and a player-coloured layer at half alpha,
            // 0.01 deeper in layer.
            spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, Color.White * Alpha, Rotation, Sprite.Origin, 1f, SpriteEffect, Layer);
            spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, color * (Alpha / 2), Rotation, Sprite.Origin, 1f, SpriteEffect, Layer + 0.01f);
        }
    }
}
