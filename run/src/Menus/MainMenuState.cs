/*
 * Runs the title screen and main menu: a splash with a press-start prompt, then player sign-in
 * through the Guide and storage selection, after which the artwork crossfades to its menu textures
 * and the main menu mode opens. The credits, buy and high-score modes each switch back to the main
 * menu when Done fires. Every frame all tweens and all modes update, but only the current mode
 * sees real controls. A null currentMode means the splash is still active. When created with
 * showPressStart false, the state skips the splash and opens the main menu directly while the
 * layers drop in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using run.Animations;

namespace run.Menus
{
	class MainMenuState : GameState
	{
		private readonly QueryHighscoresCallback getLocalScores;
		private readonly QueryHighscoresCallback getGlobalScores;

		private readonly Controls emptyControls;
		private readonly Animation pressStart;
		private readonly Artwork background;
		private readonly Artwork foreground;
		private readonly Artwork foregroundChoppers;
		private readonly Tweenings.FloatingBetween foregroundScale;
		private readonly Tweenings.FloatingVector2Between foregroundPosition;
		private readonly CurrentPlayer currentPlayer;

		private readonly Texture2D logo;

		private Tweenings.Drop pressStartLeave;
		private readonly Tweenings.Drop choppersEnter;
		private readonly Tweenings.Drop foregroundEnter;
		private readonly Tweenings.Drop backgroundEnter;
		private readonly List<MenuMode> menuModes;
		private readonly MainMainMenuMode mainMainMenuMode;
		private readonly CreditsMainMenuMode creditsMenuMode;
		private readonly BuyMeMenuMode buyMeMode;
		private readonly HighscoresMenuMode highscoresMode;

		/// <summary>
		/// Pad that pressed start; it stays non-null while sign-in is in progress, so further start
		/// presses are ignored.
		/// </summary>
		private PlayerIndex? startedSignIn;

		private MenuMode currentMode;
		private SoundEffect activateSound;

		public override float TargetVolume { get { return 0.6f; } }
		public override bool ForegroundIfPrevious { get { return false; } }

		public event StateChangeCallback StartGame = () => { };
		public event StateChangeCallback QuitGame = () => { };
		public event StorageDeviceChangedCallback StorageDeviceChanged = (device) => { };
		public event Action LocalScoresUpdateRequired = () => { };

		public MainMenuState(ContentManager content, bool showPressStart, QueryHighscoresCallback getLocalScores, QueryHighscoresCallback getGlobalScores, Controls controls, CurrentPlayer currentPlayer)
		{
			this.getLocalScores = getLocalScores;
			this.getGlobalScores = getGlobalScores;
			this.currentPlayer = currentPlayer;

			emptyControls = new Controls();

			background = new Artwork(content, "bg_splashscreen", "bg_menu");
			foreground = new Artwork(content, "fg_splashscreen", "fg_menu");
			logo = content.Load<Texture2D>("logo_splashscreen");
			foregroundChoppers = new Artwork(content, "fg_splashscreen_choppers", "fg_menu_choppers");
			pressStart = new Animation(content, 0.2f, 0.0f, true, "pressstart1", "pressstart2");
			// Offset added to the prompt's y of 590 in Draw; 300 puts it at 890, below the
			// 720-pixel height the other layers use.
			pressStartLeave = showPressStart ? new Tweenings.EmptyDrop(0f) : new Tweenings.EmptyDrop(300f);
			activateSound = content.Load<SoundEffect>("menu_accept");

			foregroundScale = new Tweenings.FloatingBetween(1f, 1.2f, 0.2f);
			foregroundPosition = new Tweenings.FloatingVector2Between(new Vector2(0f, 0f), new Vector2(-10f, 20f), new Vector2(0.2f, 0.2f));

			menuModes = new List<MenuMode>();

			mainMainMenuMode = createMainMenuMode(content);
			menuModes.Add(mainMainMenuMode);

			creditsMenuMode = new CreditsMainMenuMode(content);
			creditsMenuMode.Done += () => switchMode(mainMainMenuMode);
			menuModes.Add(creditsMenuMode);

			buyMeMode = new BuyMeMenuMode(content, currentPlayer);
			buyMeMode.Done += () => switchMode(mainMainMenuMode);
			menuModes.Add(buyMeMode);

			// The same lookup of the current player's local entry serves as the centre score for
			// both the local and the global lists.
			highscoresMode = new HighscoresMenuMode(content,
				() => this.getLocalScores(),
				() => this.getGlobalScores(),
				getScoreToCenterOn, getScoreToCenterOn,
				controls, currentPlayer);
			highscoresMode.Done += () => switchMode(mainMainMenuMode);
			// A purchase in the high-score view is passed on as a request to refresh local scores.
			highscoresMode.PlayerBoughtGame += () => LocalScoresUpdateRequired();
			menuModes.Add(highscoresMode);

			if (!showPressStart)
			{
				background.JumpToSecond();
				foreground.JumpToSecond();
				foregroundChoppers.JumpToSecond();
				switchMode(mainMainMenuMode);
				foregroundEnter = new Tweenings.Drop(1500f, 720f, 20f);
				backgroundEnter = new Tweenings.Drop(1500f, 3020f, 20f);
				choppersEnter = new Tweenings.Drop(1500f, 720f, 20f);
			}
			else
			{
				// These fixed values zero the offsets in Draw (3000 - 3000 for the background and
				// 720 - 720 for the foreground and choppers), so the splash starts in place.
				foregroundEnter = new Tweenings.EmptyDrop(720f);
				backgroundEnter = new Tweenings.EmptyDrop(3000f);
				choppersEnter = new Tweenings.EmptyDrop(720f);
			}
		}

		private void Highscores()
		{
			switchMode(highscoresMode);
		}

		private void Buy()
		{
			switchMode(buyMeMode);
		}

		private void Credits()
		{
			switchMode(creditsMenuMode);
		}

		void switchMode(MenuMode newMode)
		{
			// Without this check, re-selecting the current mode would Leave and Enter it again.
			if (newMode == currentMode)
				return;

			if (currentMode != null)
				currentMode.Leave();
			currentMode = newMode;
			newMode.Enter();
		}

		public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
		{
			background.Update(timeFactor);
			foreground.Update(timeFactor);
			foregroundChoppers.Update(timeFactor);
			foregroundScale.Update(timeFactor);
			foregroundPosition.Update(timeFactor);
			pressStart.Update(timeFactor);

			backgroundEnter.Update(timeFactor);
			foregroundEnter.Update(timeFactor);
			choppersEnter.Update(timeFactor);

			foreach (var mode in menuModes)
				mode.Update(timeFactor, mode == currentMode ? controls : emptyControls, currentPlayer, mode == currentMode);

			pressStartLeave.Update(timeFactor);

			if (currentMode == null)
				updateSplashScreen(timeFactor, controls, currentPlayer);

			if (controls.KeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.H))
				QuitGame();
		}

		private void updateSplashScreen(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
		{
			PlayerIndex playerIndex;

			// Only the first start press counts until a failed sign-in clears startedSignIn; the
			// next step is queued on GuideBecameInvisible depending on whether that pad's player
			// is already signed in.
			if (controls.HasStartBeenPressed(out playerIndex) && !startedSignIn.HasValue)
			{
				activateSound.Play();
				startedSignIn = playerIndex;

				currentPlayer.SetPlayerIndex(playerIndex);

				pressStartLeave = new Tweenings.Drop(1200f, 300f, 0f);

				if (!currentPlayer.IsPlayerSignedIn)
					GuideBecameInvisible += showSignInScreen;
				else
					GuideBecameInvisible += onSignInGuideClosed;
			}

			// Fired every frame the Guide is hidden. With nothing queued, only the no-op default
			// runs, and each queued handler unsubscribes itself so it runs once.
			if (!Guide.IsVisible)
				GuideBecameInvisible();
		}

		private void showSignInScreen()
		{
			GuideBecameInvisible -= showSignInScreen;
			Guide.ShowSignIn(1, false);
			// Because it is added during the event's own invocation, this handler does not run
			// now; it runs on a later frame when Guide.IsVisible is false again.
			GuideBecameInvisible += onSignInGuideClosed;
		}

		private void onSignInGuideClosed()
		{
			GuideBecameInvisible -= onSignInGuideClosed;

			// If signed in, the storage device is requested asynchronously. Otherwise the state
			// resets, so start can be pressed again and the prompt returns to its place.
			if (Gamer.SignedInGamers[startedSignIn.Value] != null)
				StorageDevice.BeginShowSelector(onStorageSelected, null);
			else
			{
				startedSignIn = null;
				pressStartLeave = new Tweenings.EmptyDrop(0f);
			}
		}

		/// <summary>
		/// Runs when the asynchronous storage selector completes; the currentMode check keeps an
		/// already open menu from crossfading and switching again.
		/// </summary>
		private void onStorageSelected(IAsyncResult ar)
		{
			StorageDevice storageDevice = StorageDevice.EndShowSelector(ar);

			StorageDeviceChanged(storageDevice);

			if (currentMode == null)
			{
				background.FadeToSecond();
				foreground.FadeToSecond();
				foregroundChoppers.FadeToSecond();
				switchMode(mainMainMenuMode);
			}
		}

		private delegate void GuideBecameInvisibleCallback();
		private event GuideBecameInvisibleCallback GuideBecameInvisible = () => { };

		private MainMainMenuMode createMainMenuMode(ContentManager content)
		{
			MainMainMenuMode menu = new MainMainMenuMode(content);

			menu.StartGame += () => StartGame();
			menu.Highscores += () => Highscores();
			menu.Buy += Buy;
			menu.Credits += Credits;
			menu.QuitGame += () => QuitGame();

			return menu;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			Vector2 backdrop = new Vector2(-50.0f, -50.0f);

			background.Draw(spriteBatch, new Vector2(3000 - backgroundEnter.Value, 0), 1.0f);

			// The logo fades out as the choppers artwork fades to its menu texture.
			Color logoColor = new Color(1, 1, 1, 1f - foregroundChoppers.Fade);
			spriteBatch.Draw(logo, new Vector2(345f, 60f) + new Vector2(0, foregroundPosition.Value.Y) * 0.7f, null, logoColor, 0f, new Vector2(), 0.7f + 0.3f * foregroundScale.Value, SpriteEffects.None, 1f);

			// Choppers move against the foreground's float at 0.7 of its size. Layers draw back to
			// front: background, logo, choppers, foreground, menu modes, prompt.
			Vector2 choppersPosition = -foregroundPosition.Value * 0.7f + new Vector2(0, -720 + choppersEnter.Value);
			foregroundChoppers.Draw(spriteBatch, choppersPosition, foregroundScale.Value);

			Vector2 position = backdrop + foregroundPosition.Value + new Vector2(0, 720 - foregroundEnter.Value);
			foreground.Draw(spriteBatch, position, foregroundScale.Value);

			foreach (var mode in menuModes)
				mode.Draw(spriteBatch);

			pressStart.Draw(spriteBatch, new Vector2(640 - pressStart.CurrentFrame.Width / 2f, 590 + pressStartLeave.Value));
		}

		private run.Highscores.HighscoreEntry getScoreToCenterOn()
		{
			// First local entry with the current player's gamer tag, or the default when none
			// matches.
			return getLocalScores.Invoke().Scores.FirstOrDefault(localScore => localScore.GamerTag == currentPlayer.GamerTag);
		}
	}
}
