/*
 * A particle pulled in around an entity's point 8,8 from its Position, leaving a trail of fading
 * copies. It moves by its own velocity and is also carried by the target's movement. It brightens
 * and shifts from startColor toward endColor as it nears that point. It dies once it is further
 * than its starting radius from its start point, which is rebuilt each update around the moving
 * target. Each update adds one ImplosionBlur snapshot, and Draw renders the trail before the
 * particle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class Implosion : Particle
    {
        private Entity target;
        private Vector2 lastPosition;
        private float angle, radius;
        private List<ImplosionBlur> blur;

        //PARTICLE CREATION
        private float cPart;
        private int partNew;

        public Implosion(Vector2 position, Vector2 velocity, Entity target, Color startColor, Color endColor, int size, float acceleration, float layer)
        : base("Pixel", position, velocity, layer, 0, 0, 0, 0, 0, acceleration, startColor, endColor, size, ParticleEffect.FadeOut, false)
        {
            this.target = target;
            // The start is stored as an angle and radius around the target's centre, so the start
            // point can be rebuilt after the target moves.
            angle = (float)Math.Atan2(position.Y - (target.Position.Y + 8), position.X - (target.Position.X + 8));
            lastPosition = new Vector2(target.Position.X + 8, target.Position.Y + 8);
            radius = Vector2.Distance(position, new Vector2(target.Position.X + 8, target.Position.Y + 8));
            blur = new List<ImplosionBlur>();
        }
        public override void Update(GameTime gameTime)
        {
            // cPart gains 1 and loses its rounded value, so exactly one blur is added per update.
            cPart++;
            partNew = (int)Math.Round(cPart);
            cPart -= partNew;

            for (var i = 0; i < partNew; i++)
                blur.Add(new ImplosionBlur(Color, Position, Layer, Alpha, SpriteName, Size));

            // The loop runs backwards so RemoveAt does not skip the next item.
            for (var i = blur.Count - 1; i >= 0; i--)
            {
                blur[i].Update();
                if (!blur[i].isActive)
                    blur.RemoveAt(i);
            }

            Velocity += (Acceleration - 1) * Velocity * (float)Game1.Delta;
            // The target's movement since the last update, times Delta, is added so the particle
            // follows the target.
            Position += Velocity + (new Vector2(target.Position.X + 8, target.Position.Y + 8) - lastPosition) * (float)Game1.Delta;
            // Alpha is 0 at the starting radius and 1 at the centre, and it goes negative if the
            // particle is further out.
            Alpha = 1 - Vector2.Distance(Position, new Vector2(target.Position.X + 8, target.Position.Y + 8)) / radius;
            // Each channel is blended linearly; at alpha 0.5, red 200 to 100 gives 150. The new
            // Color has full opacity, and fading is left to Alpha.
            Color = new Color((int)(startColor.R + ((endColor.R - startColor.R) * Alpha)), (int)(startColor.G + ((endColor.G - startColor.G) * Alpha)), (int)(startColor.B + ((endColor.B - startColor.B) * Alpha)));

            // The centre lies one radius from the start point, so this ends the particle after it
            // passes the centre or drifts sideways.
            if (Vector2.Distance(new Vector2((target.Position.X + 8) + (float)(Math.Cos(angle) * radius), (target.Position.Y + 8) + (float)(Math.Sin(angle) * radius)), Position) > radius)
                IsAlive = false;

            // This must run after the move so the next update sees only that update's target
            // movement.
            lastPosition = new Vector2(target.Position.X + 8, target.Position.Y + 8);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            foreach (var b in blur)
                b.Draw(spriteBatch);

            base.Draw(spriteBatch);
        }
    }
    /// <summary>
    /// A fixed copy of the particle's color, position, alpha, sprite and size that fades in place.
    /// </summary>
    class ImplosionBlur
    {
        private float alpha, layer;
        private Color color;
        private Vector2 position;
        private string spriteName;
        private float size;
        public bool isActive;
        public ImplosionBlur(Color color, Vector2 position, float layer, float alpha, string spriteName, float size)
        {
            this.alpha = alpha;
            this.layer = layer;
            this.color = color;
            this.position = position;
            this.spriteName = spriteName;
            this.size = size;
            isActive = true;
        }
        public void Update()
        {
            // A copy starting at alpha 1 lasts 10 Delta units.
            alpha -= (float)(0.1f * Game1.Delta);
            if (alpha <= 0)
                isActive = false;
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            var spr = SpriteManager.GetSprite(spriteName);
            spriteBatch.Draw(spr.Texture, position, null, color * alpha, 0, spr.Origin, size, SpriteEffects.None, layer);
        }
    }
}
