/*
 * Keeps a vertical list of entries and a cursor. Up and down input move the cursor, confirm
 * activates the selected entry, and back calls the quit callback. Entries marked OnlyInTrial are
 * skipped by the cursor and not drawn once the game is no longer a trial. Update must run every
 * frame so the entries animate and learn whether they are selected.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace run.Menus
{
	class Menu
	{
		readonly MenuEntryActivatedCallback onQuit;
		readonly List<MenuEntry> menuEntries;
		int cursorPosition;
		SoundEffect activateSound;

		public Menu(MenuEntryActivatedCallback onQuit, ContentManager content)
		{
			menuEntries = new List<MenuEntry>();
			this.onQuit = onQuit;

			activateSound = content.Load<SoundEffect>("menu_accept");
		}

		/// <summary>
		/// Without a quit callback, back input does nothing.
		/// </summary>
		public Menu(ContentManager content)
			: this(() => { }, content)
		{ }

		public void AddEntry(MenuEntry entry)
		{
			menuEntries.Add(entry);
		}

		public void Update(float timeFactor, Controls controls)
		{
			// If the selected entry is trial-only and the game is no longer a trial, the cursor
			// jumps back to the first entry.
			if (menuEntries[cursorPosition].OnlyInTrial && !Guide.IsTrialMode)
				cursorPosition = 0;

			// Move to next menu entry
			if (controls.HasKeyBeenPressed(Keys.Down) || controls.LeftThumbstickDown() ||
				controls.HasButtonBeenPressed(Buttons.DPadDown))
			{
				activateSound.Play();
				// The loop steps past hidden trial-only entries and needs at least one visible
				// entry to stop.
				do
					cursorPosition = GameMath.ProperModulo(cursorPosition + 1, menuEntries.Count);
				while (menuEntries[cursorPosition].OnlyInTrial && !Guide.IsTrialMode);
			}

			// Move to previous menu entry
			if (controls.HasKeyBeenPressed(Keys.Up) || controls.LeftThumbstickUp() ||
				controls.HasButtonBeenPressed(Buttons.DPadUp))
			{
				activateSound.Play();
				do
					cursorPosition = GameMath.ProperModulo(cursorPosition - 1, menuEntries.Count);
				while (menuEntries[cursorPosition].OnlyInTrial && !Guide.IsTrialMode);
			}

			// Activate current menu entry
			if (controls.HasKeyBeenPressed(Keys.Enter) || controls.HasButtonBeenPressed(Buttons.A) ||
				controls.HasButtonBeenPressed(Buttons.Start))
			{
				menuEntries[cursorPosition].Activate();
				activateSound.Play();
			}

			// Quit menu
			if (controls.HasKeyBeenPressed(Keys.Escape) || controls.HasButtonBeenPressed(Buttons.B) ||
				controls.HasButtonBeenPressed(Buttons.Back))
				onQuit();

			for (int i = 0; i < menuEntries.Count; ++i)
				menuEntries[i].Update(timeFactor, cursorPosition == i);
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 menuPosition)
		{
			float y = menuPosition.Y;
			for (int i = 0; i < menuEntries.Count; ++i)
			{
				if (!menuEntries[i].OnlyInTrial || Guide.IsTrialMode)
				{
					// Entries are centred on menuPosition.X and placed 100 apart. Hidden entries
					// take no slot, so with the second entry hidden, the third is drawn at Y+100.
					Vector2 position = new Vector2(menuPosition.X - menuEntries[i].Width / 2, y);
					menuEntries[i].Draw(spriteBatch, position, cursorPosition == i);
					y += 100;
				}
			}
		}
	}
}
