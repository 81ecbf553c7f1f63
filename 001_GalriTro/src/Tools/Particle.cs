/*
 * A sprite particle that drifts along a wandering heading, scales its speed each frame by an
 * acceleration factor, fades by one of three effects and steps through sprite-sheet frames. The
 * constructor sets the frame count and timers. Update advances motion, alpha, colour and frame,
 * and clears IsAlive when the lifetime runs out. Draw renders the current frame with the stored
 * rotation, flip and size, and subclasses override Update and Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    internal class Particle
    {
        private Vector2 position;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        private Vector2 velocity;

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        private float layer;

        public float Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        private float rotation;

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        private SpriteEffects spriteEffects;

        public SpriteEffects SpriteEffects
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }

        private float alpha;

        public float Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        /// <summary>
        /// Alpha at creation; the fade curves scale this rather than the current alpha.
        /// </summary>
        private float startAlpha;

        private string spriteName;

        public string SpriteName
        {
            get { return spriteName; }
            set { spriteName = value; }
        }

        /// <summary>
        /// Total lifetime in milliseconds, which timer counts down from.
        /// </summary>
        private int deathTimer;

        public int DeathTimer
        {
            get { return deathTimer; }
            set { deathTimer = value; }
        }

        private bool isAlive;

        public bool IsAlive
        {
            get { return isAlive; }
            set { isAlive = value; }
        }

        private float acceleration;

        public float Acceleration
        {
            get { return acceleration; }
            set { acceleration = value; }
        }

        public Color startColor;
        private float size;

        public enum ParticleEffect
        {
            FadeOut,
            FadeInOut,
            NoFade
        }

        private ParticleEffect effect;

        private Rectangle sourceRectangle;

        public Color endColor;
        private Color color;

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public Rectangle SourceRectangle
        {
            get { return sourceRectangle; }
            set { sourceRectangle = value; }
        }

        /// <summary>
        /// Remaining life in milliseconds; IsAlive is cleared once it reaches 0 or below.
        /// </summary>
        public int timer;
        public int animationTimer;
        /// <summary>
        /// Largest random change to the heading in degrees per frame, scaled by Delta.
        /// </summary>
        private int directionWiggle;
        /// <summary>
        /// Heading in degrees. Update rebuilds velocity from it, so after the first update this
        /// heading, not the starting velocity's angle, sets the direction.
        /// </summary>
        private float dir;
        private int currentFrame;
        private int totalFrames;
        public int millisecondsPerFrame;
        private bool animate;

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public int CurrentFrame
        {
            get { return currentFrame; }
            set { currentFrame = value; }
        }

        public Particle(string spriteName, Vector2 position, Vector2 velocity, float layer, float rotation, int dir, int directinoWiggle, float alpha, int deathTimer, float acceleration, Color color, Color endColor, float size, ParticleEffect effect, bool animate)
        {
            this.spriteName = spriteName;
            this.position = position;
            this.velocity = velocity;
            this.layer = layer;
            this.rotation = rotation;
            this.alpha = alpha;
            this.startAlpha = alpha;
            this.deathTimer = deathTimer;
            this.acceleration = acceleration;
            this.startColor = color;
            this.endColor = endColor;
            this.size = size;
            this.effect = effect;
            this.directionWiggle = directinoWiggle;
            this.dir = dir;
            this.animate = animate;
            isAlive = true;
            Sprite s = SpriteManager.GetSprite(spriteName);
            // Any sheet other than 1×1 counts as multi-frame.
            if (s.Rows + s.Columns > 2)
            {
                sourceRectangle = new Rectangle(0, 0, s.Width, s.Height);
                totalFrames = s.Rows * s.Columns;
                if (animate)
                {
                    // Integer split of lifetime across frames, e.g. 500 ms over 8 frames gives 62
                    // ms each, so one cycle roughly spans the lifetime.
                    millisecondsPerFrame = deathTimer / totalFrames;
                }
                else
                {
                    // Non-animated multi-frame particles keep one random frame.
                    currentFrame = ParticleSystem.rand.Next(totalFrames);
                }
            }

            timer = deathTimer;
            animationTimer = millisecondsPerFrame;
        }

        public virtual void Update(GameTime gameTime)
        {
            // Uses the Milliseconds component of the elapsed time.
            timer -= gameTime.ElapsedGameTime.Milliseconds;
            animationTimer -= gameTime.ElapsedGameTime.Milliseconds;
            // Position uses TimeScale and Delta; the acceleration step below uses only Delta.
            position += velocity * Game1.TimeScale * (float)Game1.Delta;
            // With Delta 1 this multiplies velocity by acceleration each frame: 1 keeps speed, and
            // 0.95 slows it by 5 percent.
            velocity += (acceleration - 1) * velocity * (float)Game1.Delta;
            dir += ParticleSystem.rand.Next(-directionWiggle, directionWiggle + 1) * (float)Game1.Delta;
            float speed = velocity.Length();
            velocity = new Vector2(speed * (float)Math.Cos(MathHelper.ToRadians(dir)), speed * (float)Math.Sin(MathHelper.ToRadians(dir)));
            // FadeInOut with deathTimer 1000: alpha starts at 0 and rises to nearly startAlpha
            // just above timer 500 ((500/501 − 0.5) × 2 ≈ 0.996). It then falls linearly to 0.
            if (effect == ParticleEffect.FadeInOut)
            {
                int middle = deathTimer / 2;
                if (timer > middle)
                {
                    alpha = ((float)middle / timer - 0.5f) * 2 * startAlpha;
                }
                else
                {
                    alpha = ((float)timer / (deathTimer - middle)) * startAlpha;
                }
            }
            else if (effect == ParticleEffect.FadeOut)
            {
                // FadeOut follows log2(1 + remaining fraction): 1 at full life, about 0.585 at
                // half life and 0 at the end, so it stays bright longer than a linear fade. NoFade
                // leaves alpha as set.
                alpha = (float)Math.Log(1 + ((float)timer / deathTimer), 2) * startAlpha;
            }

            // Colour is interpolated by alpha, not by time: alpha 1 gives endColor and alpha 0
            // gives startColor.
            color = new Color((int)(startColor.R + (endColor.R - startColor.R) * alpha), (int)(startColor.G + (endColor.G - startColor.G) * alpha), (int)(startColor.B + (endColor.B - startColor.B) * alpha));
            // The particle finishes this update; ParticleSystem.Update removes it.
            if (timer <= 0)
            {
                isAlive = false;
            }

            // Adding rather than resetting keeps the overshoot; at most one frame advances per
            // Update, wrapping at totalFrames.
            if (animate && animationTimer <= 0)
            {
                currentFrame++;
                animationTimer += millisecondsPerFrame;
                if (currentFrame == totalFrames)
                {
                    currentFrame = 0;
                }
            }

            sourceRectangle = AnimationRectangle();
        }

        public virtual Rectangle AnimationRectangle()
        {
            Sprite s = SpriteManager.GetSprite(SpriteName);
            int width = s.Width;
            int height = s.Height;
            // Frames run row by row: with 4 columns, frame 6 is row 1, column 2, at (2 × width,
            // height).
            int row = (int)((float)currentFrame / s.Columns);
            int column = currentFrame % s.Columns;
            return new Rectangle(width * column, height * row, width, height);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            Sprite s = SpriteManager.GetSprite(SpriteName);
            // Multiplying colour by alpha scales all four channels.
            spriteBatch.Draw(s.Texture, position, sourceRectangle, color * alpha, rotation, s.Origin, size, spriteEffects, layer);
        }
    }
}
