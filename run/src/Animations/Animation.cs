/*
 * Plays a list of textures as a looping animation whose position is a float that Update advances
 * by one frame per delay units of time factor. CurrentFrame and NextFrame take the integer part of
 * that position modulo the frame count. Every Draw overload ends in the last one, which rotates
 * the frame about its center. When smooth is set, that overload also cross-fades into the next
 * frame near the end of each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace run.Animations
{
    internal class Animation
    {
        private readonly List<Texture2D> frames;
        private readonly float delay;

        /// <summary>
        /// Fractional frame position that never wraps. The offset starts it part-way, so with two
        /// frames an offset of 1.5 shows the second frame halfway through its time.
        /// </summary>
        private float currentFrame;
        private bool smooth;

        public Texture2D CurrentFrame
        {
            get
            {
                // Example: with 3 frames and a position of 7.4, (int)7.4 % 3 gives index 1. With
                // no frames the modulo divides by zero and throws.
                return frames[(int)currentFrame % frames.Count];
            }
        }

        public Texture2D NextFrame
        {
            get
            {
                return frames[(int)(currentFrame + 1) % frames.Count];
            }
        }

        public Animation(ContentManager content, float delay, float offset, bool smooth, params string[] frames)
        {
            this.currentFrame = offset;
            this.frames = new List<Texture2D>();
            this.delay = delay;
            this.smooth = smooth;
            foreach (var frame in frames)
            {
                this.frames.Add(content.Load<Texture2D>(frame));
            }
        }

        public void Update(float timeFactor)
        {
            // With delay 0.3 and a timeFactor of 0.1, each call adds a third of a frame.
            currentFrame += (timeFactor / delay);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 pos)
        {
            Draw(spriteBatch, pos, 1, 0);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 pos, float alpha, float rotation)
        {
            Rectangle src = new Rectangle(0, 0, CurrentFrame.Width, CurrentFrame.Height);
            Rectangle dest = new Rectangle((int)pos.X, (int)pos.Y, CurrentFrame.Width, CurrentFrame.Height);
            Draw(spriteBatch, src, dest, alpha, rotation);
        }

        internal void Draw(SpriteBatch spriteBatch, Rectangle src, Rectangle dest)
        {
            Draw(spriteBatch, src, dest, 1, 0);
        }

        internal void Draw(SpriteBatch spriteBatch, Rectangle src, Rectangle dest, float alpha, float rotation)
        {
            float factorCurr = 1;
            float factorNext = 0;
            // Share of the current frame still left: at 2.8 it is 0.2, and at exactly 3.0 it is 1,
            // so a fresh frame starts fully opaque.
            float factorCurrTime = (int)currentFrame + 1 - currentFrame;

            // Cross-fade only in the last 30% of each frame; at 0.2 remaining the current frame
            // gets alpha 0.667 and the next 0.333.
            if (smooth && factorCurrTime <= 0.3f)
            {
                factorCurr = factorCurrTime / 0.3f;
                factorNext = 1 - factorCurr;
            }

            Vector2 origin = new Vector2(CurrentFrame.Width, CurrentFrame.Height) / 2f;
            
            // SpriteBatch puts the origin at the destination point, so shifting by the origin
            // keeps the top-left at dest while rotation pivots about the frame's center.
            Rectangle moveDest = new Rectangle(dest.X + (int)origin.X, dest.Y + (int)origin.Y, dest.Width, dest.Height);
            Color color = new Color(1f, 1f, 1f, factorNext * alpha);
            // The next frame is drawn first so the current frame lies on top. Without smooth its
            // alpha is 0.
            spriteBatch.Draw(NextFrame, moveDest, src, color, rotation, origin, SpriteEffects.None, 1);
            Color color2= new Color(1f, 1f, 1f, factorCurr * alpha);
            spriteBatch.Draw(CurrentFrame, moveDest, src, color2, rotation, origin, SpriteEffects.None, 1);
        }
    }
}
