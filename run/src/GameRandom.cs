/*
 * Wraps one shared System.Random, created once in the static constructor; float and int results
 * fall in [0, 1) or [0, max).
 */
using System;
using System.Collections.Generic;

namespace run
{
    static class GameRandom
    {
        static readonly Random rnd;

        static GameRandom()
        {
            rnd = new Random();
        }

        public static float GetFloat()
        {
            return (float)rnd.NextDouble();
        }

        public static float GetFloat(float max)
        {
            return (float)(rnd.NextDouble()*max);
        }

        public static int GetInt(int max)
        {
            return rnd.Next(max);
        }

        /// <summary>
        /// An empty list throws, because Next(0) returns 0 and index 0 is out of range.
        /// </summary>
        public static T Choice<T>(List<T> list)
        {
            return list[rnd.Next(list.Count)];
        }
    }
}
