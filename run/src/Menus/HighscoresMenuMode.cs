/*
 * Runs a highscores menu that cycles through local, friend and global score screens and finishes
 * when the player presses back. Each frame, Update picks the three-screen set when the player is
 * online or the game is in trial mode, and otherwise picks a single local-scores screen. Only the
 * focused screen of the picked set gets the real controls. The other screens are still updated
 * with empty controls. Score lists come from injected callbacks and are cut to at most ten
 * entries. They are then turned into numbered rows with at most one highlighted row. Enter resets
 * to the first screen and makes the next Update skip input handling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using run.Highscores;
using DistributedStorage;

namespace run.Menus
{
	internal class HighscoresMenuMode: MenuMode
	{
		public event Action PlayerBoughtGame;
		private readonly DropButtonHint back;
        private readonly HighscoreScreen[] highscoreScreens;
        /// <summary>
        /// Holds only a local-scores screen, used while the player is offline and not in trial
        /// mode.
        /// </summary>
        private readonly HighscoreScreen[] offlineHighscoreScreens; 
		/// <summary>
		/// Points at one of the two arrays above and is reassigned at the start of every Update.
		/// </summary>
		private HighscoreScreen[] currentHighscoreScreens;
		private readonly QueryHighscoresCallback getLocalHighscores;
		private readonly QueryHighscoresCallback getGlobalHighscores;
		private readonly QueryHighlightCallback getHighlightScore;
		private readonly QueryHighlightCallback getScoreToCenterOn;
		/// <summary>
		/// Given to every screen without focus in place of the real controls.
		/// </summary>
		private readonly Controls emptyControls = new Controls();

		/// <summary>
		/// Index into the current set, wrapped at each Update because the set can shrink between
		/// frames.
		/// </summary>
		private int currentScreen;
		/// <summary>
		/// Set by Enter and cleared by the first Update, which then returns before reading Enter or
		/// Escape.
		/// </summary>
		private bool firstFrame;
		private readonly Controls controls;
		private readonly CurrentPlayer currentPlayer;
		private SoundEffect activateSound;

		public HighscoresMenuMode(ContentManager content, QueryHighscoresCallback getLocalHighscores, QueryHighscoresCallback getGlobalHighscores, QueryHighlightCallback getHighlightScore, QueryHighlightCallback getScoreToCenterOn, Controls controls, CurrentPlayer currentPlayer)
		{
			this.getLocalHighscores = getLocalHighscores;
			this.getGlobalHighscores = getGlobalHighscores;
			this.getHighlightScore = getHighlightScore;
			this.getScoreToCenterOn = getScoreToCenterOn;
			this.controls = controls;
			this.currentPlayer = currentPlayer;

			// The lambda reads the event when a screen invokes it, so subscribers added after
			// construction still receive it.
			Action playerBoughtGameCallback = () => PlayerBoughtGame();
			highscoreScreens = new HighscoreScreen[]
			                   {

				                   new HighscoreScreen(content, "highscores_localscores", "highscores_tofriendscores",
				                                       getLocalScores, true, currentPlayer, playerBoughtGameCallback),
				                   new HighscoreScreen(content, "highscores_friendscores", "highscores_toglobalscores",
				                                       getFriendScores, currentPlayer, playerBoughtGameCallback),
				                   new TopTenHighscoreScreen(content, "highscores_globalscores", "highscores_tolocalscores",
				                                             getGlobalScoresAroundOwn, getGlobalTopTen, currentPlayer, playerBoughtGameCallback)
			                   };
            // The next-screen label is null because this set has no other screen to switch to.
            offlineHighscoreScreens = new []{ new HighscoreScreen(content, "highscores_localscores", null, getLocalScores, true, currentPlayer, playerBoughtGameCallback) };
            currentHighscoreScreens = offlineHighscoreScreens;
			back = new DropButtonHint(content, "highscores_back", "highscores_b", false);
			activateSound = content.Load<SoundEffect>("menu_accept");
		}

		public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer, bool showing)
		{
            currentHighscoreScreens = currentPlayer.PlayerOnline || Guide.IsTrialMode ? highscoreScreens : offlineHighscoreScreens;
            // For example, index 2 in the online set becomes 0 if the player drops to the
            // one-screen offline set.
            currentScreen %= currentHighscoreScreens.Length;

            // Both sets are updated every frame, so a screen keeps running while its set is
            // hidden.
            for (int i = 0; i < offlineHighscoreScreens.Length; i++)
            {
                bool hasFocus = currentHighscoreScreens == offlineHighscoreScreens && currentScreen == i;
                offlineHighscoreScreens[i].Update(timeFactor, hasFocus ? controls : emptyControls);
            }
            for (int i = 0; i < highscoreScreens.Length; i++)
            {
                // Focus follows the set chosen above, so a hidden screen never takes input.
                bool hasFocus = currentHighscoreScreens == highscoreScreens && currentScreen == i;
                highscoreScreens[i].Update(timeFactor, hasFocus ? controls : emptyControls);
            }

			back.Update(timeFactor);

			if (firstFrame)
			{
				firstFrame = false;
				return;
			}

			if (controls.HasKeyBeenPressed(Keys.Enter) || controls.HasButtonBeenPressed(Buttons.A))
			{
                // The offline set has length 1, so this branch only runs with the online set,
                // which is why the lines below index highscoreScreens directly. Presses cycle 0,
                // 1, 2, 0.
                if (currentHighscoreScreens.Length > 1)
                {
                    activateSound.Play();
                    highscoreScreens[currentScreen].Leave();
                    currentScreen = (currentScreen + 1) % highscoreScreens.Length;
                    highscoreScreens[currentScreen].Enter();
                }
			}
			// Escape or B always ends the menu, whichever set is showing.
			if (controls.HasKeyBeenPressed(Keys.Escape) || controls.HasButtonBeenPressed(Buttons.B))
			{
				activateSound.Play();
				InvokeDone();
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
            // Draws every screen of the current set, not just the focused one.
            foreach (HighscoreScreen screen in currentHighscoreScreens)
                screen.Draw(spriteBatch);
			back.Draw(spriteBatch, Vector2.Zero);
		}

		public override void Leave()
		{
            // Only the focused screen gets FinalLeave; the others were already left when focus
            // moved away.
            currentHighscoreScreens[currentScreen].FinalLeave();
			back.Leave();
		}

		public override void Enter()
		{
			currentScreen = 0;
            // Both sets start on their first screen, so either one is entered whichever set the
            // next Update picks.
            offlineHighscoreScreens[currentScreen].Enter();
            highscoreScreens[currentScreen].Enter();
			firstFrame = true;
			back.Enter();
		}

		/// <summary>
		/// Filters the global list down to friends and the player in its original order. Rows are
		/// numbered from 1 by position within that filtered list, not by global rank.
		/// </summary>
		private List<HighscoreScreenEntry> getFriendScores()
		{
			ReadOnlyCollection<HighscoreEntry> globalScores = getGlobalHighscores().Scores;
			var friendGamerTags = controls.GetFriendGamerTags();
			var topPlayerScores = from globalScore in globalScores
								  where friendGamerTags.Contains(globalScore.GamerTag)
									 || globalScore.GamerTag == currentPlayer.GamerTag
								  select globalScore;
			return convertToHighscoreScreenEntries(topPlayerScores.Take(10), 1, getHighlightScore);
		}

		private List<HighscoreScreenEntry> getLocalScores()
		{
			ReadOnlyCollection<HighscoreEntry> localScores = getLocalHighscores().Scores;
			// The highlight callback returns null, so no local row is highlighted unless an entry
			// equals null.
			return convertToHighscoreScreenEntries(localScores.Take(10), 1, () => null);
		}

		/// <summary>
		/// Shows up to ten global entries starting five above the entry to centre on. For example,
		/// a match at index 12 gives top 7, which shows indices 7 to 16 ranked 8 to 17. A match at
		/// index 3 clamps top to 0.
		/// </summary>
		private List<HighscoreScreenEntry> getGlobalScoresAroundOwn()
		{
			ReadOnlyCollection<HighscoreEntry> globalScores = getGlobalHighscores().Scores;
			HighscoreEntry scoreToCenterOn = getScoreToCenterOn();
			int offset = findIndexToCenterOn(globalScores, scoreToCenterOn);
			int top = Math.Max(offset - 5, 0);
			return convertToHighscoreScreenEntries(globalScores.Skip(top).Take(10), top + 1, getHighlightScore);
		}

		private List<HighscoreScreenEntry> getGlobalTopTen()
		{
			HighscoreList globalScores = getGlobalHighscores();
			return convertToHighscoreScreenEntries(globalScores.Scores.Take(10), 1, getHighlightScore);
		}

		/// <summary>
		/// Returns 0 when there is nothing to centre on or no entry matches, so the view then
		/// starts at the top of the list.
		/// </summary>
		private int findIndexToCenterOn(IEnumerable<HighscoreEntry> scores, HighscoreEntry scoreToCenterOn)
		{
			if (scoreToCenterOn == null)
				return 0;

			int i = 0;
			foreach (HighscoreEntry score in scores)
			{
				if (score.Equals(scoreToCenterOn))
					return i;
				i++;
			}
			return 0;
		}

		/// <summary>
		/// Ranks are positionOffset plus the entry's index in the sequence. The highlight callback
		/// is called once per conversion, not once per entry.
		/// </summary>
		private List<HighscoreScreenEntry> convertToHighscoreScreenEntries(IEnumerable<HighscoreEntry> highscoreEntries, int positionOffset, QueryHighlightCallback getHighlightScore)
		{
			bool hasHighlightedGlobalEntry = false;
			var results = new List<HighscoreScreenEntry>();
            var highlightedEntry = getHighlightScore();
			int i = 0;
			foreach (var entry in highscoreEntries)
			{
				// If several rows equal the highlighted entry, only the first one is highlighted.
				bool highlightGlobalEntry = entry.Equals(highlightedEntry) && !hasHighlightedGlobalEntry;
				results.Add(new HighscoreScreenEntry(positionOffset + i, entry.GamerTag, entry.Score, highlightGlobalEntry));
				if (highlightGlobalEntry)
					hasHighlightedGlobalEntry = true;
				i++;
			}
			return results;
		}
	}
}
