/*
 * Hosts one current GameState plus an optional previous state, which keeps updating with
 * input-free controls and is drawn behind or in front of the current one. The developer logo leads
 * to the main menu, starting a game goes through a loading screen into IngameState, and ingame
 * events return to the menu or restart. Local highscores are saved to storage and also put into a
 * key-value store shared by a DistributionSession; each store update is cached to disk and reloads
 * the global list. Quit, sign-out, storage errors and exiting set shutdownDistrSession, and every
 * Update stops the session while that flag is set. Music volume follows a tween toward the current
 * state's target volume.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using run.Menus;
using run.Ingame;
using run.Highscores;
using DistributedStorage;
using run.Tweenings;
using Guide = Microsoft.Xna.Framework.GamerServices.Guide;

namespace run {
    public class RunGame : Game {

        public const string GameName = "GET TO THA CHOPPA TWOOO!!2";
        public const string GameVersion = "1.0";
        public const string HighscoresContainer = "GET TO THA CHOPPA TWOOO!!2";
        public const string LocalHighscoresFilename = "scores.sav";
        public const string CacheFilename = "cache.sav";

        private readonly GraphicsDeviceManager graphics;
        /// <summary>
        /// Never updated, so its snapshots stay at their defaults and key or button edge queries on
        /// it return false; it is handed to the background state.
        /// </summary>
        private readonly Controls emptyControls;
        private readonly Controls controls;
        private readonly KeyValueStore scoreStore;
        private readonly HighscoreList localScores;
        private readonly HighscoreList globalScores;
        private readonly CurrentPlayer currentPlayer;
        private DistributionSession distrSession;
        private SpriteBatch spriteBatch;
        private GameState prevGameState;
        private GameState currentState;
        private Song menuMusic;
        private Linear volumeLinear;
        private bool shutdownDistrSession;
        private Texture2D fade;
        /// <summary>
        /// Starts at zero alpha, so the fade overlay stays invisible until DoFade runs.
        /// </summary>
        private Tweening1D fadeTween = new Linear(0, 0);

        public RunGame() {
            // The GamerServices APIs used here (Gamer, Guide, SignedInGamer) need this component
            // registered.
            Components.Add(new GamerServicesComponent(this));
            Storage.StorageError += onStorageError;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            emptyControls = new Controls();
            controls = new Controls();
            SignedInGamer.SignedOut += onPlayerSignedOut;
            Exiting += onExiting;

            // A constant tween holding the volume at 0.5 until Update retargets it for the current
            // state.
            volumeLinear = new Linear(0, 0.5f, 0.5f);
            MediaPlayer.Volume = volumeLinear.Value;

            localScores = new HighscoreList();
            globalScores = new HighscoreList();
            scoreStore = new KeyValueStore(GameVersion);
            scoreStore.Updated += onKvStoreUpdated;
            currentPlayer = new CurrentPlayer();
        }

        private void onExiting(object sender, EventArgs e) {
            shutdownDistrSession = true;
            // No Update runs after exiting, so sharing is stopped here for the process to end.
            if (distrSession != null)
                distrSession.StopUpdate();
        }

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            menuMusic = Content.Load<Song>("menu");

            // The return values are discarded. Loading here fills the ContentManager's cache, so
            // later loads of these assets are served from it.
            Content.Load<Texture2D>("loading_bg");
            Content.Load<Texture2D>("loading1");
            Content.Load<Texture2D>("loading2");
            Content.Load<Texture2D>("loading_start1");
            Content.Load<Texture2D>("loading_start2");
            Content.Load<Texture2D>("loading_a1");
            Content.Load<Texture2D>("loading_a2");
            fade = Content.Load<Texture2D>("fade");

            var devLogo = new DeveloperLogoState(this, Content);
            // When the logo finishes, the main menu opens with its press-start prompt and no
            // background state.
            devLogo.Done += () => showMainMenu(true, false);
            currentState = devLogo;
        }

        private void showMainMenu(bool showPressStart, bool rememberPrevious) {
            if (MediaPlayer.GameHasControl) {
                MediaPlayer.Play(menuMusic);
                MediaPlayer.IsRepeating = true;
            }
            var mainMenu = new MainMenuState(Content, showPressStart, () => localScores, () => globalScores, controls, currentPlayer);
            mainMenu.StorageDeviceChanged += onStorageDeviceChanged;
            mainMenu.QuitGame += onQuit;
            mainMenu.StartGame += loadGame;
            mainMenu.LocalScoresUpdateRequired += asyncSaveLocalScores;
            // With rememberPrevious, the outgoing state, such as the game being left, stays as a
            // background that is still updated and drawn.
            prevGameState = rememberPrevious ? currentState : null;
            currentState = mainMenu;
        }

        private void onQuit() {
            shutdownDistrSession = true;
            Exit();
        }

        private void onStorageDeviceChanged(StorageDevice device) {
            // A chain of asynchronous callbacks: set the device, check for the local score file,
            // load it if present, register the save callback, then load the cached key-value store
            // when storage is available. A fresh DistributionSession is created in either case.
            Storage.SetDevice(device, () => {
                Storage.FileExists(GameName, LocalHighscoresFilename, exists => {
                    if (exists) {
                        try {
                            Storage.Load(GameName, LocalHighscoresFilename, serializedScores => {
                                localScores.LoadScores(serializedScores);
                            });
                        }
                        catch (IOException) { }
                        catch (InvalidOperationException) { }
                    }
                    localScores.SetScoresUpdatedCallback(onLocalScoresUpdated);
                    Action startDistributionSession = delegate {
                        // Cleared so that the next Update does not stop the new session at once.
                        // Each device change creates a new session.
                        shutdownDistrSession = false;
                        distrSession = new DistributionSession(scoreStore);
                        // StartUpdate is only called when the player is online.
                        if (currentPlayer.PlayerOnline)
                            distrSession.StartUpdate(currentPlayer.PlayerIndex);
                    };
                    if (Storage.StorageAvailable) {
                        Storage.LoadKeyValueStore(GameName, GameVersion, scoresFromDisk => {
                            scoreStore.UpdateWith(scoresFromDisk, false);
                            globalScores.LoadScores(scoresFromDisk);
                            startDistributionSession();
                        });
                    } else {
                        startDistributionSession();
                    }
                });
            });
        }

        private void startGame(bool retry) {
            var gamerTag = Gamer.SignedInGamers[controls.CurrentPlayer].Gamertag;
            var game = new IngameState(Content, localScores, globalScores, gamerTag, retry, controls, currentPlayer);
            game.BackToMainMenu += () => showMainMenu(false, true);
            game.RestartGame += () => startGame(true);
            game.LocalScoresUpdateRequired += asyncSaveLocalScores;
            // On the first start, the loading screen is kept as the previous state; a retry keeps
            // nothing.
            prevGameState = retry ? null : currentState; // <- kill background
            currentState = game;
            if (!retry && MediaPlayer.GameHasControl) {
                MediaPlayer.IsRepeating = true;
                // Loading and playing happen on a thread-pool thread, so this method returns
                // before the song is loaded.
                ThreadPool.QueueUserWorkItem(callback => {
                    MediaPlayer.Play(Content.Load<Song>("track"));
                });
            }
        }

        private void loadGame() {
            var loading = new LoadingScreenState(Content);
            loading.Done += () => startGame(false);
            prevGameState = currentState;
            currentState = loading;
        }

        private void onPlayerSignedOut(object sender, SignedOutEventArgs e) {
            // Only a sign-out of the controlling player matters; other players signing out are
            // ignored.
            if (e.Gamer.PlayerIndex == controls.CurrentPlayer) {
                shutdownDistrSession = true;
                showMainMenu(true, false);
            }
        }

        private void onStorageError() {
            shutdownDistrSession = true;
        }

        protected override void Update(GameTime gameTime) {
            controls.Update();
            // Milliseconds to seconds: a 16.67 ms frame gives 0.01667.
            var deltaSec = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000);
            if (prevGameState != null) {
                // The background state gets emptyControls, so only the current state receives real
                // input.
                prevGameState.Update(deltaSec, emptyControls, currentPlayer);
            }
            currentState.Update(deltaSec, controls, currentPlayer);
            volumeLinear.Update(deltaSec);
            // Rebuilt only when the target changes, starting from the current volume. For example,
            // a volume of 0.5 with a new target of 0 and a fade speed of 1 gives Linear(1, 0.5,
            // 0).
            if (volumeLinear.To != currentState.TargetVolume) {
                volumeLinear = new Linear(currentState.FadeSpeed, volumeLinear.Value, currentState.TargetVolume);
            }
            MediaPlayer.Volume = volumeLinear.Value;
            // StopUpdate is called on every frame while the flag is set, not just once.
            if (shutdownDistrSession && distrSession != null) {
                distrSession.StopUpdate();
            }
            fadeTween.Update(deltaSec);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Color.White);
            // Immediate sorting draws in call order, so the layering is set by the order of the
            // calls below.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // A background state draws under the current one unless it asks to be in the
            // foreground, in which case it draws after it.
            if (prevGameState != null && !prevGameState.ForegroundIfPrevious)
                prevGameState.Draw(spriteBatch);

            currentState.Draw(spriteBatch);

            if (prevGameState != null && prevGameState.ForegroundIfPrevious)
                prevGameState.Draw(spriteBatch);

            var color = new Color(1, 1, 1, fadeTween.Value);
            // The fade texture is drawn last at the origin, over everything, with the tween's
            // alpha.
            spriteBatch.Draw(fade, default(Vector2), color);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        private void onKvStoreUpdated(KeyValueStore delta) {
            // Every store update rewrites the whole store to the cache file and rebuilds the
            // global list from it.
            Storage.Save(GameName, CacheFilename, scoreStore);
            globalScores.LoadScores(scoreStore);
        }

        private void onLocalScoresUpdated() {
            asyncSaveLocalScores();
        }

        private void asyncSaveLocalScores() {
            // Writes one serialisation to the local file and puts another, keyed by the player's
            // gamer tag, into the shared store.
            var ser = localScores.SerializeScores(false);
            Storage.Save(GameName, LocalHighscoresFilename, ser);
            var storePut = localScores.SerializeScores(true, currentPlayer.GamerTag);
            scoreStore.Put(currentPlayer.GamerTag, storePut);
        }

        public void DoFade(Action whileBlack) {
            // Fades to opaque from the current alpha, runs whileBlack, then fades back to zero.
            // For example, starting at alpha 0.4, it goes 0.4 to 1, runs the action, then goes 1
            // to 0.
            fadeTween = new Linear(1, fadeTween.Value, 1, () => {
                whileBlack();
                fadeTween = new Linear(1, fadeTween.Value, 0);
            });
        }
    }
}
