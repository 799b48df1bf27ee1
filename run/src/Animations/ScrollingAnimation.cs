using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace run.Animations
{
    /// <summary>
    /// Background that repeats horizontally across a 1280 px wide screen by drawing the animation
    /// twice.
    /// </summary>
    class ScrollingAnimation
    {
        private Animation anim;
        public float Offset { get; set; }

        public ScrollingAnimation(Animation anim)
        {
            this.anim = anim;
        }

        public void Update(float timeFactor)
        {
            anim.Update(timeFactor);
        }

        public void Draw(SpriteBatch spriteBatch, float posY) 
        {
            // ProperModulo keeps the position in [0, 1280) for negative offsets too; the second
            // copy sits one width to the left. Example: offset -100 gives 1180 and -100.
            Vector2 drawPos = new Vector2(GameMath.ProperModulo(Offset, 1280f), posY);
            Vector2 drawPos2 = new Vector2(GameMath.ProperModulo(Offset, 1280f) - 1280f, posY);
            anim.Draw(spriteBatch, drawPos);
            anim.Draw(spriteBatch, drawPos2);
        }
    }
}
