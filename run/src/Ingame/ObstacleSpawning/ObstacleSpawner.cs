/*
 * Feeds obstacles into the running game as a chain of patterns. Each ObstacleCombination holds
 * timed spawn actions plus an end value, and Update advances it with the distance delta and
 * camera. When it raises Done, the handler picks a random pattern other than the last one and
 * subscribes itself to that pattern in turn. Spawn actions create mines, missiles and zombies
 * ahead of the camera on the ground line and add them to the game state. Update also recomputes
 * SpeedFactor from the distance, and InsertPause uses that factor to stretch its pause.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;

namespace run.Ingame.ObstacleSpawning
{
    internal class ObstacleSpawner
    {
        private readonly IngameState gameState;
        private readonly ContentManager content;
        /// <summary>
        /// Last chosen pattern builder. It stays null until the first random choice, so that choice
        /// may take any entry.
        /// </summary>
        private ObstacleCombinationSpawnFunction lastObstacleCombinationFunction;
        private ObstacleCombination currentCombination;
        private readonly ObstacleCombinationSpawnFunction[] combinationFunctions;

        /// <summary>
        /// Recomputed on every Update, from 1.0 up to 3.2.
        /// </summary>
        public float SpeedFactor { get; private set; }

        private class SpeedStep
        {
            public SpeedStep(int score, float speed)
            {
                Score = score;
                Speed = speed;
            }

            public int Score { get; private set; }
            public float Speed { get; private set; }
        }

        public ObstacleSpawner(IngameState gameState, ContentManager content, bool retry)
        {
            combinationFunctions = createObstacleFunctionList();
            this.content = content;
            this.gameState = gameState;
            SpeedFactor = 1.0f;
            // A retry starts with an empty "retry" combination that only runs to its end.
            // Otherwise play starts with one delayed zombie. In both cases the Done subscription
            // links the start into the random chain.
            currentCombination = retry ? new ObstacleCombination("retry").EndCombination(1000) : spawnFirstZombie();
            currentCombination.Done += chooseNextCombination;
        }

        /// <summary>
        /// spawnSingleZombie is listed twice, so it fills two of the ten candidate slots.
        /// </summary>
        private ObstacleCombinationSpawnFunction[] createObstacleFunctionList()
        {
            return new ObstacleCombinationSpawnFunction[]
            {
                spawnSingleZombie,
                spawnSingleZombie,
                spawnSingleMine,
                spawnSingleMissile,
                spawnMineField,
                spawnMineMissileCombo,
                spawnMineMissileMineCombo,
                spawnZombieMineZombieMissile,
                spawnZombieMineZombieMine,
                spawnMissileMineMissileCombo
            };
        }

        /// <summary>
        /// The thresholds must stay ascending, because Update keeps the speed of the last step
        /// passed in array order.
        /// </summary>
        private readonly SpeedStep[] speedSteps = new[]
		{
			new SpeedStep(   5000, 1.1f),
			new SpeedStep(  10000, 1.2f),
			new SpeedStep(  15000, 1.3f),
			new SpeedStep(  20000, 1.4f),
			new SpeedStep(  25000, 1.5f),
			new SpeedStep(  30000, 1.6f),
			new SpeedStep(  35000, 1.7f),
			new SpeedStep(  40000, 1.8f),
            new SpeedStep(  45000, 1.9f),
			new SpeedStep(  50000, 2.0f),
			new SpeedStep(  60000, 2.1f),
			new SpeedStep(  70000, 2.2f),
			new SpeedStep(  80000, 2.3f),
			new SpeedStep(  90000, 2.4f),
			new SpeedStep( 100000, 2.5f),
			new SpeedStep( 110000, 2.6f),
            new SpeedStep( 120000, 2.7f),
            new SpeedStep( 140000, 2.8f),
            new SpeedStep( 160000, 2.9f),
			new SpeedStep( 180000, 3.0f),
			new SpeedStep( 200000, 3.1f),
			new SpeedStep( 220000, 3.2f)
		};

        public void Update(float distDelta, float distance, Camera cam)
        {
            currentCombination.Update(distDelta, cam);
            SpeedFactor = 1.0f;
            foreach (var s in speedSteps)
            {
                // The comparison is strict: at 5000 the speed stays 1.0, at 47000 the last step
                // passed is 45000 and gives 1.9, and past 220000 it stays 3.2.
                if (distance > s.Score)
                {
                    SpeedFactor = s.Speed;
                }
            }
        }

        public void InsertPause()
        {
            // Replaces the current pattern at once without waiting for it to end. At a SpeedFactor
            // of 2.0 the pause value is 5000.
            currentCombination = new ObstacleCombination("pause").EndCombination(2500.0f * SpeedFactor);
            currentCombination.Done += chooseNextCombination;
        }

        private void chooseNextCombination()
        {
            // Delegate inequality compares method and target, so the two spawnSingleZombie entries
            // are equal and both are excluded after a single zombie.
            Func<ObstacleCombinationSpawnFunction, bool> notLastCombination = x => x != lastObstacleCombinationFunction;
            if (combinationFunctions.Length > 1)
            {
                var possibleCombinations = combinationFunctions.Where(notLastCombination);
                // After a single zombie 8 candidates remain; after any other pattern, 9 remain.
                var newFunction = GameRandom.Choice(possibleCombinations.ToList());
                currentCombination = newFunction();
                lastObstacleCombinationFunction = newFunction;
            }
            else
            {
                currentCombination = combinationFunctions[0]();
            }
            // Every new combination must get this subscription, or the chain stops once that
            // combination ends.
            currentCombination.Done += chooseNextCombination;
        }

        private ObstacleCombination spawnSingleZombie()
        {
            return new ObstacleCombination("single_zombie")
                    .AddObstacle(0, spawnAttackingZombie)
                    .EndCombination(200);
        }
        
        private ObstacleCombination spawnSingleMine()
        {
            return new ObstacleCombination("single_mine")
                .AddObstacle(0, spawnMine)
                .EndCombination(600);
        }
        
        private ObstacleCombination spawnSingleMissile()
        {
            return new ObstacleCombination("single_missile")
                .AddObstacle(0, spawnMissile)
                .EndCombination(1300);
        }

        private ObstacleCombination spawnMineField()
        {
            return new ObstacleCombination("minefield")
                .AddObstacle(0, spawnMine)
                .AddObstacle(500, spawnMine)
                .AddObstacle(500, spawnMine)
                .AddObstacle(500, spawnMine)
                .AddObstacle(500, spawnMine)
                .EndCombination(600);
        }

        private ObstacleCombination spawnMineMissileCombo()
        {
            return new ObstacleCombination("mine_missile")
                .AddObstacle(0, spawnMine)
                .AddObstacle(0, spawnMissile)
                .EndCombination(1200);
        }

        private ObstacleCombination spawnMineMissileMineCombo()
        {
            return new ObstacleCombination("mine_missile_mine")
                .AddObstacle(0, spawnMine)
                .AddObstacle(0, spawnMissile)
                .AddObstacle(1200, spawnMine)
                .EndCombination(500);
        }

        private ObstacleCombination spawnMissileMineMissileCombo()
        {
            return new ObstacleCombination("missile_mine_missile")
                .AddObstacle(0, spawnMissile)
                .AddObstacle(900, spawnMissile)
                .AddObstacle(200, spawnMine)
                .EndCombination(1000);
        }

        private ObstacleCombination spawnZombieMineZombieMissile()
        {
            return new ObstacleCombination("zombie_mine_zombie_missile")
                .AddObstacle(0, spawnAttackingZombie)
                .AddObstacle(200, spawnMine)
                .AddObstacle(400, spawnMissile)
                .AddObstacle(300, spawnAttackingZombie)
                .EndCombination(1200);
        }

        private ObstacleCombination spawnZombieMineZombieMine()
        {
            return new ObstacleCombination("zombie_mine_zombie")
                .AddObstacle(0, spawnAttackingZombie)
                .AddObstacle(200, spawnMine)
                .AddObstacle(800, spawnAttackingZombie)
                .AddObstacle(200, spawnMine)
                .EndCombination(700);
        }

        private ObstacleCombination spawnFirstZombie()
        {
            return new ObstacleCombination("first_zombie")
                .AddObstacle(4000, spawnAttackingZombie)
                .EndCombination(400);
        }

        private void spawnMine(Camera cam)
        {
            // Mines and zombies appear 1280 past the camera X and missiles 850 past it, all at
            // IngameState.GroundY.
            var obj = new Mine(gameState, cam.Position.X + 1280, IngameState.GroundY, content);
            gameState.AddObject(obj);
        }

        private void spawnMissile(Camera cam)
        {
            var obj = new Missile(gameState, cam.Position.X + 850, IngameState.GroundY, content);
            gameState.AddObject(obj);
        }

        private void spawnAttackingZombie(Camera cam)
        {
            // The last argument is true whenever GameRandom.GetFloat() returns below 0.2.
            var obj = new RightZombie(gameState, cam.Position.X + 1280, IngameState.GroundY, content, GameRandom.GetFloat() < 0.2f);
            gameState.AddObject(obj);
        }
    }
}
