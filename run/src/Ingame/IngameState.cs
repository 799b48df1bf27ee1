/*
 * Runs one round of the game: it owns every game object, the camera, the scrolling background,
 * sounds, score counters and an optional overlay (countdown, pause, buy, bonus or game over) that
 * decides how much of the world keeps moving. Update first decides whether to open the pause or
 * buy overlay, then calls updateGame with gameplay or eye-candy time depending on the overlay's
 * StopGame value, and finally updates the overlay itself. Objects created during a frame go
 * through AddObject into newObjects and join allObjects and the per-type lookup only in
 * performObjectAddition. A self-rescheduling timeout spawns bonus items whose callbacks change
 * speedFactor, mute and bonusActive until their end callbacks reset them. Fail ends the round,
 * stores the local score and switches to the game-over overlay, whose events are passed on through
 * BackToMainMenu, RestartGame and LocalScoresUpdateRequired.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using run.Ingame.ObstacleSpawning;
using run.Highscores;
using run.Ingame.Overlays;
using System.Linq;
using run.Tweenings;

namespace run.Ingame
{
    class IngameState : GameState
    {
        /// <summary>
        /// Once the score reaches this, Update opens the buy overlay, at most once per round
        /// because of showedBuyDialog.
        /// </summary>
        private const int MaxTrialScore = 40000;

        /// <summary>
        /// Above this score TargetVolume drops to 0, and the looping heartbeat starts whenever
        /// sounds are not muted.
        /// </summary>
        public const int HeartbeatScore = 200000;

        #region Callbacks
        public event StateChangeCallback BackToMainMenu = delegate { };
        public event StateChangeCallback RestartGame = delegate { };
        /// <summary>
        /// Raised whenever the game-over overlay raises its own LocalScoresUpdateRequired, see
        /// showGameOverScreen.
        /// </summary>
        public event Action LocalScoresUpdateRequired;
        #endregion

        #region Properties
		/// <summary>
		/// The score check comes first, so a high score silences the music even under an overlay;
		/// otherwise the overlay's volume is scaled by 0.9, e.g. a bonus overlay created with 0.3
		/// gives 0.27.
		/// </summary>
		public override float TargetVolume {
			get {
				if (player.Score > HeartbeatScore)
					return 0;

				if (currentOverlay == null)
					return 0.9f;
				else
					return currentOverlay.TargetVolume * 0.9f;
			}
		}

        public override float FadeSpeed
        {
            get { return 1000f; }
        }

        public override bool ForegroundIfPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// The player only leaves the Player list after being flagged Disposable and removed in
        /// updateGame, so this stays true for its death frames.
        /// </summary>
        public bool PlayerAlive
        {
            get { return GetObjectsByType(ObjectType.Player).Count > 0; }
        }

        /// <summary>
        /// True while the heartbeat loops or a knight or Melletec bonus has set mute; explosions
        /// then play no sound and the heartbeat is not started again.
        /// </summary>
        public bool MuteSounds
        {
            get { return heartbeat.State == SoundState.Playing || mute; }
        }
        #endregion

        #region Constants
        public const float GroundY = 0.0f;

        private readonly Vector2 camOffset = new Vector2(-320, -640);

        /// <summary>
        /// Fires onBackgroundChoppers every 15 units of eye-candy time, so bonus speedups do not
        /// change its cadence.
        /// </summary>
        private readonly Tweenings.Regularly backgroundChoppers;
        #endregion

        #region Can not be recreated
        /// <summary>
        /// Supplied by the caller instead of being built here; Fail adds the round's score to
        /// localScores and both lists go to the game-over overlay.
        /// </summary>
        private readonly HighscoreList localScores;
        private readonly HighscoreList globalScores;
        #endregion

        #region Scores
        private readonly ScoreCounter scoreCounter;
        private readonly ScoreCounter highScoreCounter;
        #endregion
		
        #region Obstacles
        private readonly ObstacleSpawner obstacleSpawner;
        #endregion

        #region Game oriented
        private readonly Camera camera;
        private readonly Player player;
        private readonly List<GameObject> allObjects;
        private readonly List<GameObject> newObjects;
        private readonly ContentManager content;
        /// <summary>
        /// Counts down in gameplay time and starts at 0, so the first updateZombies call spawns a
        /// zombie at once.
        /// </summary>
        private float zombieDelay;
        #endregion

        #region Eyecandy
        private Animations.ScrollingAnimation clouds;
        private readonly Animations.ScrollingAnimation skyline;
        private readonly Animations.ScrollingAnimation floor;
        #endregion

        #region Overlays
        /// <summary>
        /// Overlay restored by onContinueGame when a pause or buy overlay closes; the buy path sets
        /// it to null.
        /// </summary>
        private Overlays.Overlay prevOverlay;
        private Overlays.Overlay currentOverlay;
        #endregion

        private readonly ParticleEngine particleEngine;
        private readonly Dictionary<ObjectType, List<GameObject>> objectsByType;

        private readonly string gamerTag;
        private readonly Controls controls;
        private readonly CurrentPlayer currentPlayer;
        private readonly SoundEffect deathPiano;
        private readonly SoundEffectInstance heartbeat;
        private readonly SoundEffect explosionSound;

        private bool showedBuyDialog = false;
        /// <summary>
        /// Replaced by a new TimeOut each time it fires, which is how bonus spawning repeats.
        /// </summary>
        private TimeOut spawnExtra;

        private bool bonusActive = false;
        /// <summary>
        /// Multiplies gameplay time in updateGame; 4 during the knight and Melletec bonuses, 1
        /// otherwise.
        /// </summary>
        private float speedFactor = 1;

        /// <summary>
        /// Best local score for this gamer tag at construction time, or 0 when there is none; fixed
        /// for the whole round.
        /// </summary>
        private readonly int highScore;
        private bool mute;

        /// <summary>
        /// retry moves the player and the starting zombies closer together, is passed to
        /// MainChopper and ObstacleSpawner, and skips the countdown overlay.
        /// </summary>
        public IngameState(ContentManager content, HighscoreList localScores, HighscoreList globalScores, string gamerTag, bool retry, Controls controls, CurrentPlayer currentPlayer)
        {
            this.content = content;
            this.gamerTag = gamerTag;
            this.localScores = localScores;
            this.globalScores = globalScores;
            this.controls = controls;
            this.currentPlayer = currentPlayer;

            // A fresh start puts the player at 4100 and the four zombies at 80, 25, -35 and -75; a
            // retry uses 550 and shifts the zombies by 300 to 380, 325, 265 and 225.
            int playerOffset = retry ? 550 : 4100;

            player = new Player(this, GroundY, playerOffset, content);
            particleEngine = new ParticleEngine(content);

            camera = new Camera(camOffset);
            Vector2 camPos = new Vector2(player.Position.X, GroundY);
            // Centering now means the very first Draw already uses the player's position.
            camera.CenterOn(camPos);

            newObjects = new List<GameObject>();
            allObjects = new List<GameObject>();
            objectsByType = new Dictionary<ObjectType, List<GameObject>>();

            var zombieOffset = retry ? 300 : 0;
            AddObject(player);
            AddObject(new Zombie(this, zombieOffset+80, GroundY, content));
            AddObject(new Zombie(this, zombieOffset+25, GroundY, content));
            AddObject(new Zombie(this, zombieOffset-35, GroundY, content));
            AddObject(new Zombie(this, zombieOffset-75, GroundY, content));
            AddObject(new MainChopper(this, content, retry));

            var scoresForCurrent = localScores.Scores.Where(s => s.GamerTag == gamerTag);
            // Max throws on an empty sequence, so the count check supplies 0 for a gamer with no
            // local scores.
            highScore = scoresForCurrent.Count() > 0 ? scoresForCurrent.Max(s => s.Score) : 0;

            // YCombinator passes the delegate to itself as f, which lets each run schedule the
            // next one by building a new TimeOut around f; the first attempt comes after 20, later
            // ones after 20 plus GameRandom.GetFloat(30).
            spawnExtra = new TimeOut(20.0f, FuncTools.YCombinator(new Func<Action, Action>(f => delegate
            {
                bool noBonuses = GetObjectsByType(ObjectType.BonusItem).Count <= 0;
                // A bonus is only spawned when none is active, none is waiting on screen and the
                // player still exists; otherwise the attempt is simply pushed to a later timeout.
                if (bonusActive || !noBonuses || GetObjectsByType(ObjectType.Player).Count <= 0)
                {
                    spawnExtra = new TimeOut(20.0f + GameRandom.GetFloat(30.0f), f);
                    return;     // There is already a bonus on screen, try again after next timeout
                }

                // Each branch adds a BonusItem whose pickup callback starts the bonus; every end
                // callback hides a BonusOverlay that is still showing and resets bonusActive,
                // speedFactor and mute.
                switch (GameRandom.GetInt(3))
                {
                    // The multiplier bonus only sets bonusActive; speed and sounds stay as they
                    // are, and its overlay keeps full volume 1.0.
                    case 0: AddObject(new BonusItem(this, new[] { "orb_purple1", "orb_purple2" }, content, delegate
                            {
                                player.ActivateMultiplier(delegate
                                {
                                    if ((currentOverlay as BonusOverlay) != null)
                                        (currentOverlay as BonusOverlay).Hide();
                                    
                                    bonusActive = false;
                                    speedFactor = 1;
                                    mute = false;
                                });
                                showBonusOverlay(new string[] { "multiplier_message1", "multiplier_message2" }, new string[] { }, 1.0f);
                                bonusActive = true;
                            })); break;
                    case 1: AddObject(new BonusItem(this, new[] { "orb_orange1", "orb_orange2" }, content, delegate
                            {
                                // The knight bonus gives the player a callback that inserts a
                                // pause into the obstacle spawner plus the end callback, then runs
                                // gameplay at four times speed with sounds muted.
                                player.ActivateKnight(delegate { obstacleSpawner.InsertPause(); }, delegate 
                                {
                                    if ((currentOverlay as BonusOverlay) != null)
                                        (currentOverlay as BonusOverlay).Hide();
                                    
                                    bonusActive = false;
                                    speedFactor = 1;
                                    mute = false;
                                });
                                showBonusOverlay(new string[] { "knight_power1", "knight_power2" }, new string[] { "knight_power" }, 0.3f);
                                speedFactor = 4;
                                bonusActive = true;
                                mute = true;
                            })); break;
                    case 2: AddObject(new BonusItem(this, new[] { "orb_melletec1", "orb_melletec2" }, content, delegate
                            {
                                // The Melletec bonus is a separate object rather than player
                                // state; it receives the camera and the same pause and end
                                // callbacks as the knight.
                                AddObject(new MelletecPup(this, content, camera, delegate { obstacleSpawner.InsertPause(); }, delegate
                                {
                                    if ((currentOverlay as BonusOverlay) != null)
                                        (currentOverlay as BonusOverlay).Hide();
                                    bonusActive = false;
                                    speedFactor = 1;
                                    mute = false;
                                }));
                                showBonusOverlay(new string[] { "melletec_active1", "melletec_active2" }, new string[] { "melletec_pup" }, 0.3f);
                                speedFactor = 4;
                                bonusActive = true;
                                mute = true;
                            })); break;
                }
                // Rescheduled after a successful spawn too, so attempts continue for the whole
                // round.
                spawnExtra = new TimeOut(20.0f + GameRandom.GetFloat(30.0f), f);
            })));

            // Add any objects that were spawned in the constructor
            performObjectAddition();

			// Each scrolling layer gets its Offset set in updateGame at its own fraction of the
			// camera movement.
			skyline = new Animations.ScrollingAnimation(
				new Animations.Animation(content, 0.3f, 0, true,
				"background1",
				"background2"
			));

			clouds = new Animations.ScrollingAnimation(
				new Animations.Animation(content, 0.3f, 0, true,
				"clouds1",
				"clouds2",
				"clouds3"
			));

			floor = new Animations.ScrollingAnimation(
				new Animations.Animation(content, 0.3f, 0, true,
				"floor1",
				"floor2",
				"floor3"
			));

            deathPiano = content.Load<SoundEffect>("death_piano");

            // Kept as an instance so its State can be checked and Stop can end the loop.
            heartbeat = content.Load<SoundEffect>("heartbeat").CreateInstance();
            heartbeat.IsLooped = true;

            explosionSound = content.Load<SoundEffect>("explosion");

            // Built after the spawnExtra delegates that use it; they read this field only when a
            // bonus is picked up, by which time it is set.
            obstacleSpawner = new ObstacleSpawner(this, content, retry);
            backgroundChoppers = new Regularly(15f);
            backgroundChoppers.Triggered += onBackgroundChoppers;

            scoreCounter = new ScoreCounter(content, "scoretext1", "scoretext2");
            highScoreCounter = new ScoreCounter(content, "teh_rulor1", "teh_rulor2");
			
			// The countdown runs only on a fresh start; a retry begins straight away with no
			// overlay.
			if(!retry)
				currentOverlay = new Overlays.CountdownOverlay(content);
        }

        /// <summary>
        /// Spawns three choppers in a row 250 apart going left from x = -200 at a shared random
        /// height; if GetFloat(200) returns 50, they sit at y = 50 and x = -200, -450 and -700.
        /// </summary>
        private void onBackgroundChoppers()
        {
            Vector2 basePos = new Vector2(-200, 100 + GameRandom.GetFloat(200) - 100);
            for (int i = 0; i < 3; i++)
            {
                Vector2 offset = new Vector2(i * -250, 0);
                BackgroundChopper chopper = new BackgroundChopper(this, basePos + offset, content);
                AddObject(chopper);
            }
        }

        /// <summary>
        /// Clears player.ReleasedJumpKey and brings back the overlay that was active before the
        /// pause or buy overlay.
        /// </summary>
        private void onContinueGame()
        {
            player.ReleasedJumpKey = false;
            currentOverlay = prevOverlay;
        }

        private void onBackToMainMenu()
        {
            heartbeat.Stop();
            BackToMainMenu();
        }

        /// <summary>
        /// Deferred: the object only becomes visible to lookups, updates and drawing after the next
        /// performObjectAddition.
        /// </summary>
        public void AddObject(GameObject obj)
        {
            newObjects.Add(obj);
        }
		
        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
        {
			// Gameplay time is scaled by the obstacle spawner's speed here and by speedFactor
			// inside updateGame, while eye-candy time stays unscaled.
			float gameplayTimeFactor = timeFactor * obstacleSpawner.SpeedFactor;
			float eyeCandyTimeFactor = timeFactor;

            // Pausing, the buy overlay and the heartbeat are all handled only when the current
            // overlay allows pausing.
            bool canPause = currentOverlay == null || currentOverlay.CanPause;
            if (canPause)
            {
                // Pauses on Enter, Start, a visible Guide or a disconnected controller; connection
                // is read from the controls given to the constructor, not the parameter.
                if (controls.HasKeyBeenPressed(Keys.Enter) || controls.HasButtonBeenPressed(Buttons.Start) || Guide.IsVisible || !this.controls.ControllerConnected)
                {
                    prevOverlay = currentOverlay;

                    var pauseOverlay = new PauseOverlay(content);
                    pauseOverlay.ContinueGame += onContinueGame;
                    pauseOverlay.BackToMainMenu += onBackToMainMenu;
                    pauseOverlay.FirstFrame = true;

                    currentOverlay = pauseOverlay;
                }

                if (player.Score >= MaxTrialScore && !showedBuyDialog)
                {
                    prevOverlay = null; // we don't want to come back to a pause-overlay after buying the game
                    var buyOverlay = new BuyGameOverlay(content, this.currentPlayer);
                    buyOverlay.Continue += onContinueGame;
                    buyOverlay.GameOver += onDidNotBuy;
                    buyOverlay.FirstFrame = true;
                    currentOverlay = buyOverlay;

                    showedBuyDialog = true;
                }

                if (player.Score >= HeartbeatScore && !MuteSounds)
                {
                    heartbeat.Play();
                }
            }

            // StopNothing runs a full update including the player; StopScrolling updates the world
            // at eye-candy speed with the player frozen; any other value updates only the overlay.
            if (currentOverlay == null || currentOverlay.StopGame == StopGame.StopNothing)
            {
                updateGame(gameplayTimeFactor, eyeCandyTimeFactor, controls, true);
            }

            if (currentOverlay != null)
            {
                if (currentOverlay.StopGame == StopGame.StopScrolling)
                {
                    updateGame(eyeCandyTimeFactor, eyeCandyTimeFactor, controls, false);
                }

                currentOverlay.Update(timeFactor, controls, currentPlayer);
            }
        }

        /// <summary>
        /// Declining the purchase ends the round like a death: the player is killed and the
        /// game-over flow runs.
        /// </summary>
        private void onDidNotBuy()
        {
            player.Kill();
            Fail();
        }
		
		private void updateGame(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, bool updatePlayer)
		{
			// Example: with timeFactor 0.016, spawner SpeedFactor 1 and a knight bonus
			// (speedFactor 4), objects advance by 0.064.
			gameplayTimeFactor *= speedFactor;

            // Timers and score counters use unscaled time, so a bonus speedup does not shorten the
            // bonus spawn interval.
            spawnExtra.Update(eyeCandyTimeFactor);

            scoreCounter.Update(eyeCandyTimeFactor);
            highScoreCounter.Update(eyeCandyTimeFactor);

            backgroundChoppers.Update(eyeCandyTimeFactor);

            // Spawners run before the object loop, but their new objects are only added at the end
            // of this method, so they get their first update next frame.
            updateObstacles(gameplayTimeFactor);
            updateZombies(gameplayTimeFactor);

            // Update any objects that are already updated and initialized
            for (int i = 0; i < allObjects.Count; i++)
            {
                GameObject obj = allObjects[i];

                // Don't update the player if we don't want to update it (for instance when the player is in a buy- or pause-screen)
                if (updatePlayer || obj.ObjectType != ObjectType.Player)
                {
                    // The loop re-reads Count, so anything appended to allObjects mid-loop would
                    // also be updated; AddObject only appends to newObjects.
                    obj.Update(gameplayTimeFactor, eyeCandyTimeFactor, controls, camera);
                }
            }

            particleEngine.Update(gameplayTimeFactor, eyeCandyTimeFactor, camera);

            // Remove disposable objects, but still update these objects since they may want to do some animations for 
            // a few frames before they are removed.
            for (int i = allObjects.Count - 1; i >= 0; i--)
            {
                GameObject obj = allObjects[i];
                if (obj.Disposable)
                {
                    // Removal from the per-type list as well keeps GetObjectsByType and
                    // PlayerAlive consistent; walking backwards stops RemoveAt from skipping the
                    // next element.
                    objectsByType[obj.ObjectType].Remove(obj);
                    allObjects.RemoveAt(i);
                }
            }

            // Update camera so it follows the players x-position
            Vector2 camPos = new Vector2(player.Position.X, GroundY);
            // Only X follows the player; the camera target stays at ground level.
            camera.CenterOn(camPos);
            camera.Update(gameplayTimeFactor);

            // Add new objects that were created when updating objects
            performObjectAddition();

            // Update eyecandy
            skyline.Update(eyeCandyTimeFactor);
            // Parallax: with the camera at x = 1000 the skyline is offset -500, the floor -1000
            // and the clouds -300.
            skyline.Offset = -camera.Position.X * 0.5f;

            floor.Update(eyeCandyTimeFactor);
            floor.Offset = -camera.Position.X;

            clouds.Update(eyeCandyTimeFactor);
            clouds.Offset = -camera.Position.X * 0.30f;
		}
		
        /// <summary>
        /// Creates the per-type list the first time a type appears, then empties newObjects so
        /// nothing is added twice.
        /// </summary>
        private void performObjectAddition()
        {
            foreach (GameObject obj in newObjects)
            {
                allObjects.Add(obj);

                if (objectsByType.ContainsKey(obj.ObjectType))
                {
                    objectsByType[obj.ObjectType].Add(obj);
                }
                else
                {
                    objectsByType.Add(obj.ObjectType, new List<GameObject> { obj });
                }
            }
            newObjects.Clear();
        }

        /// <summary>
        /// The spawner advances by the distance covered this frame, player.Speed times gameplay
        /// time, and stops once the player is gone.
        /// </summary>
        private void updateObstacles(float timeFactor)
        {
            if (PlayerAlive)
            {
                obstacleSpawner.Update(player.Speed * timeFactor, player.Distance, camera);
            }
        }

        /// <summary>
        /// Zombies still in newObjects are not counted; with exactly 10 zombies the countdown still
        /// runs and can add an eleventh.
        /// </summary>
        private void updateZombies(float timeFactor)
        {
            // Don't spawn any new zombies while there are more than 10 zombies.
            if (GetObjectsByType(ObjectType.Zombie).Count() > 10)
            {
                return;
            }

            zombieDelay -= timeFactor;
            if (zombieDelay <= 0.0f)
            {
                // New zombies appear 120 units left of the camera position.
                float x = camera.Position.X - 120;

                Zombie zombie = new Zombie(this, x, GroundY, content);
                AddObject(zombie);

                // The next spawn follows after 0.5 plus up to GameRandom.GetFloat(0.5) of gameplay
                // time.
                zombieDelay = 0.50f + GameRandom.GetFloat(0.5f);
            }
        }

        /// <summary>
        /// Layers from back to front: background, unsorted objects, zombies sorted by Y, particles,
        /// explosions, the chopper, bonus items, chopper doors, bonus hints, HUD and overlay.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            DrawBackground(spriteBatch, camera);

            // Draw objects that don't need to be sorted
            foreach (GameObject obj in allObjects)
            {
                if (
                        obj.ObjectType != ObjectType.Zombie &&
                        obj.ObjectType != ObjectType.Explosion &&
                        obj.ObjectType != ObjectType.Chopper &&
                        obj.ObjectType != ObjectType.BackgroundChopper)
                {
                    obj.Draw(spriteBatch, camera);
                }
            }

            // Sort zombies on y-position and draw them now so they will be in the correct layer.
            var zombies = GetObjectsByType(ObjectType.Zombie);
            var typedZombies = zombies.Cast<Zombie>().ToList();
            typedZombies.Sort(compareZombies);

            foreach (Zombie zombie in typedZombies)
            {
                zombie.Draw(spriteBatch, camera);
            }

            particleEngine.Draw(spriteBatch, camera);

            var explosions = GetObjectsByType(ObjectType.Explosion);
            foreach (GameObject explosion in explosions)
            {
                explosion.Draw(spriteBatch, camera);
            }

            // Draw choppers last since they have to be on top of everything
            var choppers = GetObjectsByType(ObjectType.Chopper);
            // Only the first object of type Chopper is drawn, and its doors are drawn after the
            // bonus items so those items appear between the chopper body and its doors.
            choppers.First().Draw(spriteBatch, camera);

            var bonusItems = GetObjectsByType(ObjectType.BonusItem);
            foreach (GameObject bonusItem in bonusItems)
            {
                bonusItem.Draw(spriteBatch, camera);
            }

            (choppers.First() as Chopper).DrawDoors(spriteBatch, camera);

            foreach (GameObject bonusItem in bonusItems)
            {
                (bonusItem as BonusItem).DrawHint(spriteBatch, camera);
            }

            // The HUD is hidden only by an overlay whose ShowHud is false.
            if (currentOverlay == null || currentOverlay.ShowHud)
            {
                DrawHud(spriteBatch);
            }

            if (currentOverlay != null)
            {
                currentOverlay.Draw(spriteBatch);
            }			
        }

        public void ShakeCam()
        {
            camera.Shake(20);
        }

        /// <summary>
        /// Lower Y sorts first, so zombies further down are drawn on top; the difference is
        /// truncated, e.g. 10.7 against 10.2 gives (int)0.5 = 0 and counts as equal.
        /// </summary>
        private int compareZombies(Zombie a, Zombie b)
        {
            return (int)(a.Position.Y - b.Position.Y);
        }

        private void DrawBackground(SpriteBatch spriteBatch, Camera cam)
        {
            // The skyline, background choppers and floor are drawn in that order at fixed heights,
            // -665 and -645, shifted by the camera's Y.
            skyline.Draw(spriteBatch, -665 - cam.Position.Y);
			
			var backgroundChoppers = GetObjectsByType(ObjectType.BackgroundChopper);
			foreach(var chopper in backgroundChoppers)
			{
				chopper.Draw(spriteBatch, cam);
			}

            floor.Draw(spriteBatch, -645 - cam.Position.Y);
        }

        private void DrawHud(SpriteBatch spriteBatch)
        {
            // The high score is drawn only when this gamer already has a local score above 0.
            scoreCounter.Draw(spriteBatch, player.Score, new Vector2(140, 50));

            if (highScore > 0)
            {
                highScoreCounter.Draw(spriteBatch, highScore, new Vector2(400, 50), ScoreCounter.Alignment.Left);
            }
        }

        public List<GameObject> GetObjects()
        {
            // Returns the live list, so callers see changes made by updateGame.
            return allObjects;
        }

        public List<GameObject> GetObjectsByType(ObjectType type)
        {
            // Unknown types get a new empty list; known types return the live list that updateGame
            // edits.
            if (!objectsByType.ContainsKey(type))
            {
                return new List<GameObject>(0);
            }
            return objectsByType[type];
        }

        public void CreateStar(Vector2 position)
        {
            // The texture name is "star" followed by GameRandom.GetInt(5) + 1.
            particleEngine.CreateParticle(
                ParticleType.Smoke, position, new Vector2(), new[] { "star" + (GameRandom.GetInt(5) + 1) }
            );
        }

        public void CreateDebris(Vector2 position)
        {
            // The torso and legs get separate random velocities with a positive X and a negative Y
            // component.
            Vector2 velocity = new Vector2(200 + GameRandom.GetFloat(600), -800 - GameRandom.GetFloat(800));
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity, "torso"
            );

            Vector2 velocity2 = new Vector2(200 + GameRandom.GetFloat(600), -800 - GameRandom.GetFloat(800));
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity2, "legs"
            );
        }

        public void CreatePlayerDebris(Vector2 position)
        {
            Vector2 velocity = new Vector2(200 + GameRandom.GetFloat(600), -800 - GameRandom.GetFloat(800));
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity, "player_death_torso"
            );

            Vector2 velocity2 = new Vector2(200 + GameRandom.GetFloat(600), -800 - GameRandom.GetFloat(800));
            // The legs start 100 units below the torso.
            particleEngine.CreateParticle(
                ParticleType.Debris, position + new Vector2(0, 100), velocity2, "player_death_legs"
            );
        }

        public void CreateAttackingZombieParts(Vector2 position, bool special)
        {
            // Fixed velocities, unlike the random ones used for other debris.
            Vector2 velocity = new Vector2(200, -800);
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity, special ? "headless_special" : "headless"
            );

            Vector2 velocity2 = new Vector2(1000, -1000);
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity2, special ? "head_special" : "head"
            );
        }

        public void CreateSmoke(Vector2 position, Vector2 velocity, string type)
        {
            particleEngine.CreateParticle(
                ParticleType.Smoke, position, velocity, type
            );
        }

        public void CreateShell(Vector2 position)
        {
            Vector2 velocity = new Vector2(200 + GameRandom.GetFloat(600), -800 - GameRandom.GetFloat(800));
            particleEngine.CreateParticle(
                ParticleType.Debris, position, velocity, "shell"
            );
        }

        public void CreateExplosion(Vector2 position, Explosion.ExplosionType type)
        {
            // The sound plays at once, but the Explosion object is only added on the next
            // performObjectAddition.
            if (!MuteSounds)
			{
				explosionSound.Play();
			}
            Explosion explosion = new Explosion(this, type, position, content);
            AddObject(explosion);
        }

        public void Fail()
        {
            // Resets the bonus state in the same way as the bonus end callbacks, so a bonus active
            // at death does not carry its speed or mute into the game-over screen.
            if (currentOverlay != null && currentOverlay as BonusOverlay != null)
                (currentOverlay as BonusOverlay).Hide();
            bonusActive = false;
            speedFactor = 1;
            mute = false;

            if (heartbeat.State == SoundState.Playing)
            {
                heartbeat.Stop();
            }

            deathPiano.Play();

            float posX = camera.Position.X;
            // Spawn a 'wall' of zombies
            for (int i = 0; i < 25; i++)
            {
                // The 25 zombies are spaced 60 apart going left from the camera X, covering posX
                // down to posX - 1440.
                Zombie zombie = new Zombie(this, posX, GroundY, content);
                AddObject(zombie);
                posX -= 60;
            }

            // The score is added before the game-over overlay is built, so the overlay receives
            // the updated list.
            localScores.AddScore(gamerTag, player.Score);
            showGameOverScreen();
        }

        private void showGameOverScreen()
        {
            var overlay = new GameOverOverlay(content, localScores, globalScores, gamerTag, player.Score, controls, currentPlayer);
            overlay.RestartGame += onRestartGame;
            overlay.BackToMainMenu += onBackToMainMenu;
            // Wrapped in a delegate so the overlay's event is passed on to this state's
            // subscribers.
            overlay.LocalScoresUpdateRequired += delegate { LocalScoresUpdateRequired(); };

            currentOverlay = overlay;
        }

        private void showBonusOverlay(string[] textures, string[] loops, float targetVolume)
        {
            // Replaces whatever overlay was showing; prevOverlay is not touched.
            currentOverlay = new BonusOverlay(content, textures, loops, targetVolume);
        }

        private void onRestartGame()
        {
            RestartGame();
        }

    }
}
