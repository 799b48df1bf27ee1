/*
 * Holds a named, ordered schedule of obstacle spawns, built by chained AddObstacle and
 * EndCombination calls, where each distance is relative to the previous entry. Update accumulates
 * the distance travelled and fires every entry that has been reached, in order. It raises Done
 * when it reaches the end marker.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace run.Ingame.ObstacleSpawning
{
    class ObstacleCombination
    {
        public event ObstacleCombinationDone Done;

        public string Name { get; private set; }

        readonly List<QueuedObstacle> obstacleQueue;
        float curDistance;

        public ObstacleCombination(string name)
        {
            obstacleQueue = new List<QueuedObstacle>();
            Name = name;
        }

        /// <summary>
        /// Offsets are cumulative: AddObstacle(100), AddObstacle(50) and then EndCombination(200)
        /// place entries at 100, 150 and 350 from the start.
        /// </summary>
        float getDistanceToCombinationStart(float inDistance)
        {
            float distanceToCombinationStart = 0f;
            if (obstacleQueue.Count > 0)
                distanceToCombinationStart =
                    obstacleQueue.Last().DistanceFromCombinationStart;
            return distanceToCombinationStart + inDistance;
        }

        public ObstacleCombination AddObstacle(float inDistance,
            ObstacleSpawnFunction spawnFunction)
        {
            float distanceToCombinationStart =
                getDistanceToCombinationStart(inDistance);

            obstacleQueue.Add(new QueuedObstacle(
                distanceToCombinationStart, spawnFunction));

            return this;
        }

        /// <summary>
        /// Use this to extend the combination, so it won't end where the last
        /// obstacle was placed.
        /// </summary>
        public ObstacleCombination EndCombination(float inDistance)
        {
            float distanceToCombinationStart =
                getDistanceToCombinationStart(inDistance);

            obstacleQueue.Add(
                QueuedObstacle.EndCombination(distanceToCombinationStart));
            return this;
        }

        public void Update(float distDelta, Camera cam)
        {
            // curDistance is never reset, so a combination runs through only once.
            curDistance += distDelta;

            // Loops while the queue has items; the break exits once the head is still ahead.
            while (obstacleQueue.Count > 0)
            {
                // Several entries can fire in one update if distDelta jumps past them, and an
                // entry is removed only after it has been handled.
                QueuedObstacle nextObstacle = obstacleQueue[0];
                if (curDistance < nextObstacle.DistanceFromCombinationStart)
                    break;

                handleSpawn(nextObstacle, cam);
                obstacleQueue.RemoveAt(0);
            }
        }

        void handleSpawn(QueuedObstacle queued, Camera cam)
        {
            // End markers carry no spawn function, so they only raise Done.
            if (queued.Done)
            {
                Done();
                return;
            }

            queued.SpawnFunction(cam);
        }
    }
}
