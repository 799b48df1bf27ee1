/*
 * One menu item with a normal and a selected two-frame animation, plus a callback that runs on
 * activation. Both animations advance on every update, so they stay in step whichever one is
 * shown. Draw picks one by the selected flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using run.Animations;

namespace run.Menus
{
	class MenuEntry
	{
		readonly Animation anim;
		readonly Animation animSelected;
		readonly MenuEntryActivatedCallback callback;
		public bool OnlyInTrial { get; private set; }
		/// <summary>
		/// Width comes from the current frame of the unselected animation; Menu uses it to centre
		/// the entry.
		/// </summary>
		public float Width { get { return anim.CurrentFrame.Width; } }

		public MenuEntry(ContentManager content, string texName, MenuEntryActivatedCallback callback)
			: this(content, texName, callback, false)
		{ }

		public MenuEntry(ContentManager content, string texName, MenuEntryActivatedCallback callback, bool onlyInTrial)
		{
			// For texName "play", this loads "play1", "play2", "play_selected1" and
			// "play_selected2".
			anim = new Animation(content, 0.2f, 0, true, new[] { texName + "1", texName + "2" });
			animSelected = new Animation(content, 0.2f, 0, true, new[] { texName + "_selected1", texName + "_selected2" });
			this.callback = callback;
			OnlyInTrial = onlyInTrial;
		}

		public void Update(float timeFactor, bool selected)
		{
			anim.Update(timeFactor);
			animSelected.Update(timeFactor);
		}

		public void Activate()
		{
			callback();
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position, bool selected)
		{
			if (selected)
				animSelected.Draw(spriteBatch, position);
			else
				anim.Draw(spriteBatch, position);
		}
	}
}
