/*
 * Declares the delegate types and enums shared across the game's namespaces. The delegates cover
 * state changes, score updates, tween completion, obstacle spawning, storage and splash-screen
 * events, and score queries. The enums cover menu states, in-game object and particle kinds, and
 * game-stopping modes.
 */
using System.Collections.Generic;
using DistributedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using run.Highscores;
using run.Menus;

namespace run
{
	internal delegate void StateChangeCallback();
}

namespace run.Highscores
{
	internal delegate void ScoresUpdateCallback();
}

namespace run.Tweenings
{
	internal delegate void TweeningDoneCallback();
}

namespace run.Ingame.ObstacleSpawning
{
	internal delegate void ObstacleSpawnFunction(Camera cam);

	internal delegate ObstacleCombination ObstacleCombinationSpawnFunction();

	internal delegate void ObstacleCombinationDone();
}

namespace run.Menus
{
	internal enum MenuState
	{
		StartScreen,
		MainMenu,
		Credits,
		BuyScreen
	}

	internal delegate void StorageDeviceChangedCallback(StorageDevice storage);
	internal delegate void SplashScreenDoneCallback(PlayerIndex playerWhoPressedStart, StorageDevice storageDevice);
	internal delegate void LoadingScreenDoneCallback();
	/// <summary>
	/// Supplies a whole score list; the highscores menu reads its Scores for local and global
	/// views.
	/// </summary>
	internal delegate HighscoreList QueryHighscoresCallback();
	/// <summary>
	/// Returns an entry to highlight or centre on. The highscores menu treats null as none, and
	/// findIndexToCenterOn then starts at the top.
	/// </summary>
	internal delegate HighscoreEntry QueryHighlightCallback();
	internal delegate void MenuEntryActivatedCallback();
	/// <summary>
	/// Matches the score getters the highscores menu passes to each screen, which return
	/// ready-numbered rows.
	/// </summary>
	internal delegate List<HighscoreScreenEntry> QueryScoresDelegate();
}

namespace run.Ingame
{
	internal enum ObjectType
	{
		Player,
		Zombie,
		Obstacle,
		Particle,
		RightZombie,
		Bullet,
		Explosion,
		Chopper,
		BackgroundChopper,
		BonusItem,
		MelletecPup
	}

	internal enum ParticleType
	{
		Debris,
		Smoke,
	}
}

namespace run.Ingame.Overlays
{
	internal enum StopGame
	{
		StopEverything, StopScrolling, StopNothing
	}
}
