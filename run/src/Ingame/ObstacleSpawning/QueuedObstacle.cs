/*
 * One scheduled entry of a combination: either a spawn function to call at a distance, or an end
 * marker made by EndCombination, which has Done set and no spawn function.
 */
namespace run.Ingame.ObstacleSpawning
{
    class QueuedObstacle
    {
        public bool Done { get; private set; }
        public float DistanceFromCombinationStart { get; private set; }
        public ObstacleSpawnFunction SpawnFunction { get; private set; }

        /// <summary>
        /// After the given distance is over, <see cref="Done"/> will be true.
        /// </summary>
        public static QueuedObstacle EndCombination(float distanceLeft)
        {
            return new QueuedObstacle(distanceLeft);
        }

        public QueuedObstacle(float distanceFromStart,
            ObstacleSpawnFunction spawnFunction)
        {
            DistanceFromCombinationStart = distanceFromStart;
            SpawnFunction = spawnFunction;
        }

        /// <summary>
        /// This constructor is private, so end markers are made only through EndCombination.
        /// </summary>
        QueuedObstacle(float distanceLeft)
        {
            DistanceFromCombinationStart = distanceLeft;
            Done = true;
        }
    }
}
