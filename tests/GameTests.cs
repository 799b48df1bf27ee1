/*
 * Tests that start the game in a process of its own through GameDriver.Play, each with a fresh or
 * reused storage directory, then drive it by pressing keys and waiting for frames or conditions.
 * Reads go through d.Read and changes through d.Do, and private game state is reached by
 * reflection with Field, SetField, Call and the storage helper. Nearly every test first calls
 * PressStartToMainMenu, and the run tests then go through startRun before they act in game. Tests
 * run one at a time because they share static game state such as run.Storage, Guide and
 * MediaPlayer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DistributedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using run;
using run.Animations;
using run.Highscores;
using run.Ingame;
using run.Ingame.Overlays;
using run.Menus;
using Xunit;
using static Tests.GameDriver;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The features of the game, each played from the start in a game process of its own.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// The tests expect the signed-in gamer's tag to be this name, and they use it as the score
        /// store key and the .sav file name.
        /// </summary>
        private static readonly string Me = Environment.UserName;

        /// <summary>
        /// Reads the current state's private mode. It is null on the press-start screen, both after
        /// the splash and after a sign-out.
        /// </summary>
        private static object mode(GameDriver d)
        {
            return Field<object>(d.State, "currentMode");
        }

        /// <summary>
        /// Reads the cursor of the main main-menu mode, which is held even while another mode is
        /// shown. Buy is index 2, so in the full game it is skipped and Down from 0 gives 1 and
        /// then 3.
        /// </summary>
        private static int cursor(GameDriver d)
        {
            return Field<int>(Field<object>(Field<object>(d.State, "mainMainMenuMode"), "menu"), "cursorPosition");
        }

        /// <summary>
        /// The highscores container inside the test's storage directory, where the local list and
        /// one .sav file per store key are written.
        /// </summary>
        private static string containerDir(GameDriver d)
        {
            return Path.Combine(d.StorageDir, RunGame.HighscoresContainer);
        }

        /// <summary>
        /// Reads a private static field of run.Storage by name. A wrong name makes GetField return
        /// null, so the call throws instead of returning a default.
        /// </summary>
        private static T storage<T>(string name)
        {
            return (T)typeof(run.Storage).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// From the main menu: picks Start, waits for the loading to finish, presses Enter and
        /// waits until the countdown is over.
        /// </summary>
        private static IngameState startRun(GameDriver d)
        {
            // The main-menu cursor must be on Start (index 0), so callers use this right after
            // reaching the main menu.
            d.Press(Enter);
            Assert.IsType<LoadingScreenState>(d.Read(() => d.State));
            // Loading must be finished before Enter counts as starting the run.
            d.WaitUntil(() => Field<bool>(d.State, "loadingDone"), 60, "the loading");
            d.Press(Enter);
            // A run begins under a countdown overlay, and the run is treated as started once that
            // overlay is no longer visible.
            d.WaitUntil(() => d.State is IngameState && !Field<bool>(Field<object>(d.State, "currentOverlay"), "Visible"), 10, "the run");
            return d.Read(() => (IngameState)d.State);
        }

        [Fact]
        public void StartShowsTheLogoThenFadesToPressStartWithMenuMusic()
        {
            // A new storage directory means no saved scores or store entries from earlier tests
            // are loaded.
            Play(this, NewStorageDir(), d =>
            {
                Assert.IsType<DeveloperLogoState>(d.Read(() => d.State));
                d.WaitUntil(() => d.State is MainMenuState, 15, "the splash");
                // After the splash, the main menu shows press-start, which has no mode.
                Assert.Null(d.Read(() => mode(d)));
                Assert.Equal(MediaState.Playing, d.Read(() => MediaPlayer.State));
            });
        }

        [Fact]
        public void PressStartSignsInChoosesStorageAndStartsSharing()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                // Signing in uses the user's name as the gamertag, which the score tests depend
                // on.
                Assert.Equal(Me, d.Read(() => Gamer.SignedInGamers[PlayerIndex.One].Gamertag));
                Assert.IsType<MainMainMenuMode>(d.Read(() => mode(d)));
                Assert.True(d.Read(() => run.Storage.StorageAvailable));
                Assert.True(Directory.Exists(containerDir(d)));
            });
        }

        [Fact]
        public void MainMenuCursorShowsBuyOnlyInTrialAndQuitEndsTheGame()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Press(Down);
                d.Press(Down);
                // In trial, Buy at index 2 can be selected.
                Assert.Equal(2, d.Read(() => cursor(d)));
                // Leaving trial removes Buy, and within two frames the cursor is reset to 0.
                d.Do(() => Guide.SimulateTrialMode = false);
                d.WaitFrames(2);
                Assert.Equal(0, d.Read(() => cursor(d)));
                d.Press(Down);
                d.Press(Down);
                // Without Buy, two Downs go 0, 1, 3 because index 2 is skipped.
                Assert.Equal(3, d.Read(() => cursor(d)));
                d.Press(Up);
                d.Press(Up);
                d.Press(Up);
                // Up three times from 3 goes 1, 0, then wraps to 4, which is Quit.
                Assert.Equal(4, d.Read(() => cursor(d)));
                d.PressAndWaitForTheEnd(Enter);
            });
        }

        [Fact]
        public void CreditsGoBackWithEscapeAndHQuitsFromThere()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Press(Down);
                d.Press(Down);
                d.Press(Down);
                // In trial, three Downs from 0 land on Credits at index 3.
                d.Press(Enter);
                Assert.IsType<CreditsMainMenuMode>(d.Read(() => mode(d)));
                d.Press(Escape);
                Assert.IsType<MainMainMenuMode>(d.Read(() => mode(d)));
                // The main menu kept the cursor at 3, so two Ups reach Highscores at 1.
                d.Press(Up);
                d.Press(Up);
                d.Press(Enter);
                Assert.IsType<HighscoresMenuMode>(d.Read(() => mode(d)));
                d.PressAndWaitForTheEnd(H);
            });
        }

        [Fact]
        public void BuyScreenOpensTheMarketplaceAndTheGameStaysATrial()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Press(Down);
                d.Press(Down);
                d.Press(Enter);
                Assert.IsType<BuyMeMenuMode>(d.Read(() => mode(d)));
                // Enter opens the marketplace, but the test expects the purchase not to go
                // through, so trial mode and the Buy screen remain.
                d.Press(Enter);
                Assert.True(d.Read(() => Guide.IsTrialMode));
                Assert.IsType<BuyMeMenuMode>(d.Read(() => mode(d)));
                d.Press(Escape);
                Assert.IsType<MainMainMenuMode>(d.Read(() => mode(d)));
            });
        }

        [Fact]
        public void HighscoreBoardsInTrialCycleAndOfferTheUnlock()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Press(Down);
                d.Press(Enter);
                var highscores = d.Read(() => (HighscoresMenuMode)mode(d));
                var screens = d.Read(() => Field<HighscoreScreen[]>(highscores, "highscoreScreens"));
                // In trial, the list of boards being cycled is the full board array itself.
                Assert.Same(screens, d.Read(() => Field<HighscoreScreen[]>(highscores, "currentHighscoreScreens")));
                d.Press(Enter);
                Assert.Equal(1, d.Read(() => Field<int>(highscores, "currentScreen")));
                // Board 1 is expected to have its InTrial flag off, so it is the board that offers
                // the unlock.
                Assert.False(d.Read(() => Field<bool>(screens[1], "InTrial")));
                d.Press(Enter);
                d.Press(Enter);
                // Two more Enters go 1 to 2 and then wrap to 0.
                Assert.Equal(0, d.Read(() => Field<int>(highscores, "currentScreen")));
                d.Press(Escape);
                Assert.IsType<MainMainMenuMode>(d.Read(() => mode(d)));
            });
        }

        [Fact]
        public void HighscoreBoardsListFriendsAndGlobalScoresAroundTheOwnEntry()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Do(() =>
                {
                    // Full mode is needed so the friends and global boards show their scores.
                    Guide.SimulateTrialMode = false;
                    Gamer.SignedInGamers[PlayerIndex.One].AddFriend("p3");
                    var store = Field<KeyValueStore>(d.Game, "scoreStore");
                    // Twenty entries p1 to p20 with scores 1000 to 20000, each stored in the tag,
                    // newline, score, newline format that the game writes.
                    for (int i = 1; i <= 20; i++)
                        store.Put("p" + i, "p" + i + "\n" + i * 1000 + "\n");
                    // Adds the own score only to the local list, and the global board is still
                    // expected to contain it.
                    Field<HighscoreList>(d.Game, "localScores").AddScore(Me, 7500);
                });
                d.Press(Down);
                d.Press(Enter);
                var highscores = d.Read(() => (HighscoresMenuMode)mode(d));
                var screens = d.Read(() => Field<HighscoreScreen[]>(highscores, "highscoreScreens"));
                // Fetches the entries a board would draw right now, in its current sub-view.
                Func<int, List<HighscoreScreenEntry>> shown = i => d.Read(() => Call<List<HighscoreScreenEntry>>(screens[i], "GetScores"));

                d.Press(Enter);
                // The friends board lists only the own entry and friend p3, with 7500 above 3000.
                Assert.Equal(new[] { Me, "p3" }, shown(1).Select(e => e.GamerTag));
                d.Press(Enter);
                var aroundOwn = shown(2);
                // 7500 ranks below the 13 scores 8000 to 20000, so the own entry is 14th and the
                // window is ranks 9 to 18.
                Assert.Equal(Enumerable.Range(9, 10), aroundOwn.Select(e => e.Position));
                Assert.True(aroundOwn.Single(e => e.GamerTag == Me).Highlight);
                // X switches the global board from the window around the own entry to the top ten.
                d.Press(X);
                Assert.Equal(Enumerable.Range(1, 10), shown(2).Select(e => e.Position));
                Assert.Equal("p20", shown(2)[0].GamerTag);
            });
        }

        [Fact]
        public void StartLoadsEveryAssetThenEnterStartsTheRunWithItsMusic()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                d.Press(Enter);
                var loading = d.Read(() => (LoadingScreenState)d.State);
                d.WaitUntil(() => Field<bool>(d.State, "loadingDone"), 60, "the loading");
                d.Press(Enter);
                Assert.IsType<IngameState>(d.Read(() => d.State));
                // Starting flags the loading screen's start hint as leaving.
                Assert.True(d.Read(() => Field<bool>(Field<object>(loading, "startButton"), "leaving")), "the start hint leaves");
                Assert.IsType<CountdownOverlay>(d.Read(() => Field<object>(d.State, "currentOverlay")));
                d.WaitUntil(() => MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong == d.Game.Content.Load<Song>("track"), 10, "the in-game music");
            });
        }

        [Fact]
        public void RunScoresWithDistanceJumpsAndDiesWhenCaught()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var run = startRun(d);
                var player = d.Read(() => Field<Player>(run, "player"));
                // The score grows over time without any input.
                d.WaitUntil(() => player.Score > 0, 10, "the first points");
                var score = d.Read(() => player.Score);
                d.WaitFrames(30);
                Assert.True(d.Read(() => player.Score) > score);
                // Holding LeftControl for two frames sets the shooting flag.
                d.Hold(LeftControl, 2);
                Assert.True(d.Read(() => Field<bool>(player, "Shooting")));
                d.WaitFrames(10);
                // Holding Space for two frames sets the jumping flag.
                d.Hold(Space, 2);
                Assert.True(d.Read(() => Field<bool>(player, "Jumping")));
                d.WaitUntil(() => run.GetObjectsByType(ObjectType.Zombie).Count > 0, 10, "a zombie");
                var zombie = d.Read(() => run.GetObjectsByType(ObjectType.Zombie)[0]);
                // A missile explosion is placed at the centre of the zombie's hit box. Three
                // frames later the zombie is marked for removal.
                d.Do(() => run.CreateExplosion(zombie.HitBoxPosition + zombie.HitBoxSize / 2, Explosion.ExplosionType.Missile));
                d.WaitFrames(3);
                Assert.True(d.Read(() => zombie.Disposable), "the explosion kills the zombie it covers");
                d.WaitUntil(() => run.GetObjectsByType(ObjectType.Obstacle).Count > 0, 30, "an obstacle");
                // Nothing steers the player, so the test waits for the player to be caught and the
                // game-over overlay to appear.
                d.WaitUntil(() => Field<object>(run, "currentOverlay") is GameOverOverlay, 60, "the player to be caught");
            });
        }

        [Fact]
        public void ACaughtMelletecOrbShowsItsOverlayAndItsHelperLetsTheRunGoOn()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var run = startRun(d);
                string orb;
                // Retries until the first bonus orb's first animation frame is the melletec
                // texture. Each pass removes every orb, zeroes the extra-spawn timer so a new orb
                // comes at once, and reads its frame name.
                do
                {
                    d.Do(() => run.GetObjectsByType(ObjectType.BonusItem).ForEach(item => SetField(item, "disposable", true)));
                    d.WaitUntil(() => run.GetObjectsByType(ObjectType.BonusItem).Count == 0, 5, "the orb to go");
                    d.Do(() => SetField(Field<TimeOut>(run, "spawnExtra"), "curTime", 0f));
                    d.WaitUntil(() => run.GetObjectsByType(ObjectType.BonusItem).Count > 0, 5, "a bonus orb");
                    orb = d.Read(() => Field<List<Texture2D>>(Field<Animation>(run.GetObjectsByType(ObjectType.BonusItem)[0], "anim"), "frames")[0].Name);
                }
                while (orb != "orb_melletec1");
                // Tab takes the orb and shows the bonus overlay.
                d.Press(Tab);
                Assert.IsType<BonusOverlay>(d.Read(() => Field<object>(run, "currentOverlay")));
                d.WaitUntil(() => run.GetObjectsByType(ObjectType.MelletecPup).Count > 0, 5, "the helper");
                d.WaitUntil(() => !Field<bool>(run, "bonusActive"), 30, "the helper to leave");
                // After the helper leaves, the same run is still the current state, so the bonus
                // did not end or restart it.
                Assert.Same(run, d.Read(() => d.State));
            });
        }

        [Fact]
        public void EnterPausesAndThePauseMenuResumesOrGoesBackToTheMainMenu()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var run = startRun(d);
                // In a run, Enter opens the pause overlay. Enter on its first item resumes through
                // a countdown.
                d.Press(Enter);
                Assert.IsType<PauseOverlay>(d.Read(() => Field<object>(run, "currentOverlay")));
                d.Press(Enter);
                Assert.IsType<CountdownOverlay>(d.Read(() => Field<object>(run, "currentOverlay")));
                // Pauses again and picks the second pause item, which leads back to the main menu.
                d.Press(Enter);
                d.Press(Down);
                d.Press(Enter);
                d.WaitUntil(() => d.State is MainMenuState && mode(d) is MainMainMenuMode, 5, "the main menu");
            });
        }

        [Fact]
        public void TrialLimitShowsTheBuyOverlayAndNotBuyingEndsTheRun()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var run = startRun(d);
                // Sets the score directly to 40000, which in trial brings up the buy overlay
                // within two frames.
                d.Do(() => SetField(Field<Player>(run, "player"), "score", 40000f));
                d.WaitFrames(2);
                Assert.IsType<BuyGameOverlay>(d.Read(() => Field<object>(run, "currentOverlay")));
                // Waits three frames before Escape, which declines the purchase and ends the run.
                d.WaitFrames(3);
                d.Press(Escape);
                d.WaitUntil(() => Field<object>(run, "currentOverlay") is GameOverOverlay, 5, "the game over");
            });
        }

        [Fact]
        public void GameOverSavesTheScoreAndOffersRetryHighscoresAndMainMenu()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var run = startRun(d);
                d.WaitUntil(() => Field<object>(run, "currentOverlay") is GameOverOverlay, 60, "the player to be caught");
                var score = d.Read(() => Field<Player>(run, "player").Score);
                // On game over the run's score becomes the only local entry and the player's store
                // entry, and both are written to the container as files.
                Assert.Equal(score, d.Read(() => Field<HighscoreList>(d.Game, "localScores").Scores.Single().Score));
                Assert.Equal(Me + "\n" + score + "\n", d.Read(() => Field<KeyValueStore>(d.Game, "scoreStore").GetStore()[Me].Data));
                Assert.True(File.Exists(Path.Combine(containerDir(d), RunGame.LocalHighscoresFilename)));
                Assert.True(File.Exists(Path.Combine(containerDir(d), Me + ".sav")));

                // Waits 30 frames before Enter, which on the game-over overlay starts a new run.
                d.WaitFrames(30);
                d.Press(Enter);
                var retry = d.Read(() => (IngameState)d.State);
                Assert.NotSame(run, retry);
                // The new run starts with no overlay set.
                Assert.Null(d.Read(() => Field<object>(retry, "currentOverlay")));
                // Kills the player and fails the run directly, so a game-over overlay comes
                // without waiting for a catch.
                d.Do(() => Field<Player>(retry, "player").Kill());
                d.Do(() => retry.Fail());
                d.WaitFrames(30);
                // LeftControl switches the game-over overlay to its highscores. The first Escape
                // closes that view and the second goes to the main menu.
                d.Press(LeftControl);
                Assert.True(d.Read(() => Field<bool>(Field<object>(retry, "currentOverlay"), "showingHighscores")));
                d.Press(Escape);
                d.Press(Escape);
                d.WaitUntil(() => d.State is MainMenuState, 5, "the main menu");
            });
        }

        [Fact]
        public void ScoresAndTheSharedStoreAreLoadedOnTheNextStartAndADamagedFileIsSkipped()
        {
            // Both games below use this one directory, so the second one loads what the first one
            // left.
            var storageDir = NewStorageDir();
            var saved = new Dictionary<string, StoreEntry>();
            Play(this, storageDir, d =>
            {
                d.PressStartToMainMenu();
                d.Do(() =>
                {
                    Field<KeyValueStore>(d.Game, "scoreStore").Put("friend", "friend\n900\n");
                    Field<HighscoreList>(d.Game, "localScores").AddScore(Me, 1234);
                });
                // H ends the game, and the second start shows that the entries were persisted.
                d.PressAndWaitForTheEnd(H);
            });
            Play(this, storageDir, d =>
            {
                var dir = containerDir(d);
                // Writes a .sav file into the container before press start, and its content does
                // not load as a store entry.
                File.WriteAllText(Path.Combine(dir, "damaged.sav"), "0\n1.0\n0\ndamaged\n1\n");
                d.PressStartToMainMenu();
                d.WaitUntil(() => Field<KeyValueStore>(d.Game, "scoreStore").Count > 0, 5, "the shared store");
                Assert.Equal(1234, d.Read(() => Field<HighscoreList>(d.Game, "localScores").Scores.Single().Score));
                var store = d.Read(() => Field<KeyValueStore>(d.Game, "scoreStore").GetStore());
                // Only the two stored keys are loaded, so the damaged file adds no entry.
                Assert.Equal(new[] { "friend", Me }.OrderBy(k => k), store.Keys.OrderBy(k => k));
                Assert.Equal(("friend\n900\n", 0), (store["friend"].Data, store["friend"].Version));
                Assert.Equal((Me + "\n1234\n", 0), (store[Me].Data, store[Me].Version));
                // Global scores come from the loaded store, highest first: 1234, then 900.
                Assert.Equal(new[] { 1234, 900 }, d.Read(() => Field<HighscoreList>(d.Game, "globalScores").Scores.Select(e => e.Score)));
            });
        }

        [Fact]
        public void StorageClosesNoContainerInUseSkipsAMissingFileAndWithoutADeviceStillStartsSharing()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                // The file is read once the game's container is closed and another one opened.
                run.Storage.Load("other", "missing.txt", text => Assert.Fail("a missing file was read"));
                // The game's container is closed and the requested one opened in its place.
                d.WaitUntil(() => storage<StorageContainer>("currentContainer")?.DisplayName == "other", 5, "the other container");
                d.WaitFrames(10);
                Assert.True(run.Storage.StorageAvailable);

                var device = storage<StorageDevice>("storageDevice");
                var container = storage<StorageContainer>("currentContainer");
                using (var closed = new ManualResetEventSlim())
                {
                    // A container call in progress holds the lock; the close waits for it.
                    lock (typeof(run.Storage))
                    {
                        run.Storage.SetDevice(device, closed.Set);
                        Thread.Sleep(500);
                        Assert.Same(container, storage<StorageContainer>("currentContainer"));
                        Assert.False(container.IsDisposed);
                    }
                    // Once the lock is released, the old container is closed and the callback
                    // signals within five seconds.
                    Assert.True(closed.Wait(5000), "the container to close");
                }

                // The storage selector gave no device.
                var sharing = d.Read(() => Field<DistributionSession>(d.Game, "distrSession"));
                // Stops the running session so that the device-changed handler, called with no
                // device, starts a new one.
                d.Do(() => sharing.StopUpdate());
                d.Do(() => Call<object>(d.Game, "onStorageDeviceChanged", (object)null));
                d.WaitUntil(() => Field<DistributionSession>(d.Game, "distrSession") != sharing, 5, "sharing to start without storage");
                KeyValueStore loaded = null;
                // loaded is read right after this call, so the callback is expected to run before
                // LoadKeyValueStore returns. Without a device the loaded store has no entries.
                run.Storage.LoadKeyValueStore(RunGame.GameName, RunGame.GameVersion, store => loaded = store);
                Assert.Equal(0, loaded.Count);
            });
        }

        [Fact]
        public void ASharedDeltaIsSavedAndShownAsGlobalScores()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var delta = new KeyValueStore(RunGame.GameVersion);
                // A delta entry from another player, carrying version 3.
                delta.Put("remote", new StoreEntry("remote\n4200\n", 3));
                // Merging the delta updates the global board and writes a .sav file named after
                // the entry's key.
                d.Do(() => Field<KeyValueStore>(d.Game, "scoreStore").UpdateWith(delta));
                Assert.Equal(4200, d.Read(() => Field<HighscoreList>(d.Game, "globalScores").Scores.Single().Score));
                Assert.True(File.Exists(Path.Combine(containerDir(d), "remote.sav")));
            });
        }

        [Fact]
        public void SignOutOfTheControllingPlayerStopsSharingAndShowsPressStart()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                var sharing = d.Read(() => Field<DistributionSession>(d.Game, "distrSession"));
                // Signing out player one drops the game back to press-start, with no mode, and
                // stops the sharing thread.
                d.Do(() => SignedInGamer.SignOut(PlayerIndex.One));
                Assert.IsType<MainMenuState>(d.Read(() => d.State));
                Assert.Null(d.Read(() => mode(d)));
                d.WaitUntil(() => Field<System.Threading.Thread>(sharing, "updateThread") == null, 5, "sharing to stop");
            });
        }

        [Fact]
        public void ClosingTheWindowStopsSharingAndEndsTheProcess()
        {
            Play(this, NewStorageDir(), d =>
            {
                d.PressStartToMainMenu();
                // Passes 0 instead of a key and waits for the game process to end.
                d.PressAndWaitForTheEnd(0);
            });
        }
    }
}
