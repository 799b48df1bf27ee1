/*
 * Shows a hint made of two looping two-frame animations, a text and a button, each loaded from its
 * path with "1" and "2" appended and both drawn at the same spot. Update advances both animations
 * and then calls the UpdateEx hook. Draw places them at the fixed position plus the GetOffset hook
 * plus a caller offset, and Enter and Leave are empty hooks for subclasses.
 */
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace run
{
    class ButtonHint
    {
        readonly Animation text;
        readonly Animation button;
        readonly Vector2 position;

        public ButtonHint(ContentManager content, string textPath, string buttonPath, Vector2 position) 
        {
            text = new Animation(content, 0.3f, 0f, true, textPath + "1", textPath + "2");
            button = new Animation(content, 0.3f, 0f, true, buttonPath + "1", buttonPath + "2");
            this.position = position;
        }

        public void Update(float timeFactor)
        {
            text.Update(timeFactor);
            button.Update(timeFactor);
            UpdateEx(timeFactor);
        }

        protected virtual void UpdateEx(float timeFactor) { }
        protected virtual Vector2 GetOffset() { return Vector2.Zero; }

        public void Draw(SpriteBatch spriteBatch, Vector2 offset)
        {
            // A caller that passes its own draw position here makes the hint move with it, as the
            // sliding score board does.
            Vector2 drawPosition = position + GetOffset() + offset;
            text.Draw(spriteBatch, drawPosition);
            button.Draw(spriteBatch, drawPosition);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Draw(spriteBatch, Vector2.Zero);
        }

        public virtual void Enter()
        { }

        public virtual void Leave()
        { }
    }
}
