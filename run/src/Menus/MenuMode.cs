/*
 * Base for menu pages that the menu drives through Update, Draw, Enter and Leave, and that report
 * completion through Done.
 */
using Microsoft.Xna.Framework.Graphics;

namespace run.Menus
{
    abstract class MenuMode
    {
        public abstract void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer, bool showing);
        public abstract void Draw(SpriteBatch spriteBatch);
        public abstract void Leave();
        public abstract void Enter();

        /// <summary>
        /// Starts with an empty delegate, so InvokeDone does not throw when nobody has subscribed.
        /// </summary>
        public event StateChangeCallback Done = delegate { };

        protected void InvokeDone()
        {
            Done();
        }
    }
}
