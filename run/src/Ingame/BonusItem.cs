/*
 * A collectible bonus drawn at fixed offsets from the first Chopper object in the parent state.
 * Its item animation and a separate Y-button hint both use the alpha of a LinearAndBack tween, and
 * the tween's completion callback makes the item disposable. While that alpha is above zero,
 * pressing Y on the gamepad or Tab on the keyboard makes the item disposable and invokes the
 * callback once.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using run.Animations;
using run.Tweenings;

namespace run.Ingame
{
    class BonusItem : GameObject
    {
        IngameState parent;
        Animation anim;
        Animation buttonAnim;
        Tweening1D alphaTween;
        System.Action callback;

        bool disposable;

        public BonusItem(IngameState parent, string[] images, ContentManager content, System.Action callback)
            : base(parent, content)
        {
            this.parent = parent;
            // Only the first two image names are used, so images needs at least two entries.
            anim = new Animation(content, 0.3f, 0, true, images[0], images[1]);

            buttonAnim = new Animation(content, 0.3f, 0, true, "y1", "y2");

            // When the tween finishes, the item becomes disposable whether it was collected or
            // not.
            alphaTween = new LinearAndBack(1, 1, 5, () => { disposable = true; });

            this.callback = callback;
        }

        public override  void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
        {
            anim.Update(eyeCandyTimeFactor);
            buttonAnim.Update(eyeCandyTimeFactor);
            alphaTween.Update(eyeCandyTimeFactor);

            if (alphaTween.Value > 0)
                if (callback != null)
                    if (controls.HasButtonBeenPressed(Buttons.Y) || controls.HasKeyBeenPressed(Keys.Tab))
                    {
                        disposable = true;
                        callback.Invoke();
                        // Clearing the callback keeps a press in a later update from invoking it a
                        // second time before the item is removed.
                        callback = null;
                    }
        }

        override public  void Draw(SpriteBatch spriteBatch, Camera cam)
        {            
            // LINQ's First() throws when the sequence is empty, so drawing needs at least one
            // Chopper object in the parent.
            Chopper chopper = (Chopper)parent.GetObjectsByType(ObjectType.Chopper).First();

            anim.Draw(spriteBatch, chopper.GetDrawPosition(cam) + new Vector2(400, 140), alphaTween.Value, 0.3f);
        }

        public void DrawHint(SpriteBatch spriteBatch, Camera cam)
        {
            Chopper chopper = (Chopper)parent.GetObjectsByType(ObjectType.Chopper).First();

            // The hint sits 10 units to the right of the item and 70 units above it: (410, 70)
            // against (400, 140).
            buttonAnim.Draw(spriteBatch, chopper.GetDrawPosition(cam) + new Vector2(410, 70), alphaTween.Value, 0);
        }

        override public ObjectType ObjectType
        {
            get { return ObjectType.BonusItem; }
        }

        public override bool Disposable
        {
            get { return disposable; }
        }

        /// <summary>
        /// The hit box is empty and sits at the origin; collection goes through the button check in
        /// Update.
        /// </summary>
        public override Vector2 HitBoxPosition
        {
            get { return new Vector2(); }
        }

        public override Vector2 HitBoxSize
        {
            get { return new Vector2(); }
        }
    }
}
