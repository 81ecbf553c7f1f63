/*
 * A flash animation follows a player, placed at the player's position plus the offset and half of
 * the player's sprite origin. It ends after one pass through its frames: done is set on the last
 * frame, and the next update that sees frame 0 deactivates it. The color is the player's on the
 * last frame and white otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class BlinkEffect : Entity
    {
        private bool done;
        private Player player;

        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        public Vector2 Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        private Vector2 offset;

        private Vector2 origin;

        private Color playerColor;
        private Color color;

        public BlinkEffect(Vector2 position, Color color) : base("Flash", position, 0.8f, Rectangle.Empty)
        {
            ID = 34;
            MillisecondsPerFrame = 50;
            playerColor = color;
        }

        public override void Update(GameTime gameTime)
        {
            if (player != null)
            {
                // The origin is cached from the followed player's sprite, so a zero origin is
                // simply read again each update.
                if (origin == Vector2.Zero)
                {
                    origin = player.Sprite.Origin;
                }

                Position.X = player.Position.X + offset.X + origin.X / 2;
                Position.Y = player.Position.Y + offset.Y + origin.Y / 2;
            }

            // Checked before base.Update runs, and only after done was set on the last frame.
            if (CurrentFrame == 0 && done)
            {
                IsActive = false;
            }

            if (CurrentFrame == TotalFrames - 1)
            {
                done = true;
            }

            base.Update(gameTime);

            if (CurrentFrame == TotalFrames - 1)
            {
                color = playerColor;
            }
            else
            {
                color = Color.White;
            }
        }


    }
}
