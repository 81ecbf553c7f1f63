/*
 * A fading copy of a player sprite frame shrinks around its centre and deactivates after 500 ms of
 * unscaled game time. The scale falls linearly from 0.7 to 0 at 350 ms and is multiplied by the
 * per-axis scaleFloat when drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class PlayerTrail : Entity
    {
        private float scale;
        private Color color;
        private Vector2 scaleFloat;
        private float timeSinceCreation;

        public PlayerTrail(string spriteName, Vector2 position, float layer, Color color, Vector2 scaleFloat, SpriteEffects spriteEffect, Rectangle sourceRectangle, int creatorId) : base(spriteName, position, layer, Rectangle.Empty)
        {
            this.color = color;
            this.scaleFloat = scaleFloat;
            CreatorId = creatorId;
            SpriteEffect = spriteEffect;
            SourceRectangle = sourceRectangle;
            ID = 4;
        }

        public override void Update(GameTime gameTime)
        {
            timeSinceCreation += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (timeSinceCreation > 500)
            {
                IsActive = false;
            }

            scale = Math.Max(-(timeSinceCreation / 500) + 0.7f, 0f);

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Offsetting by half of Width times (scale minus 1) keeps the shrinking frame centred;
            // width 16, scaleFloat.X 1 and scale 0.5 move it 4 pixels right.
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X - Sprite.Width * (scaleFloat.X * scale - 1) / 2, Position.Y - Sprite.Height * (scaleFloat.Y * scale - 1) / 2), SourceRectangle, color, Rotation, Vector2.Zero, scaleFloat * scale, SpriteEffect, Layer);
        }
    }
}
