// The library's example: two profiles signed in on this machine share their scores. Each gets its
// own KeyValueStore and DistributionSession; the first hosts a session after 20 to 29 seconds of
// finding none, then the second starts, joins it, and the two exchange their entries.
using System;
using System.Diagnostics;
using System.Threading;

using DistributedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Example
{
    /// <summary>
    /// Signs in two local profiles, each holding one scored entry, and starts sharing for the
    /// first. It then polls the in-process session list until a hosted session shows up, starts the
    /// second, and polls until both stores hold two entries. Both StopUpdate calls run whether or
    /// not sharing succeeded, and the exit code reports the result.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            var firstStore = signInWithScore(PlayerIndex.One, "Alice", 120000);
            var secondStore = signInWithScore(PlayerIndex.Two, "Bob", 95000);
            var first = new DistributionSession(firstStore);
            var second = new DistributionSession(secondStore);

            first.StartUpdate(PlayerIndex.One);
            bool hosted = waitUntil(TimeSpan.FromSeconds(60), () =>
            {
                var found = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null);
                using (var sessions = NetworkSession.EndFind(found))
                    return sessions.Count > 0;
            });
            // The second starts only once a hosted session is listed, so when it searches the
            // first's session is already there.
            if (hosted)
                second.StartUpdate(PlayerIndex.Two);
            // A count of 2 means each store has both gamertag keys. The && skips this wait when
            // nothing was hosted.
            bool shared = hosted && waitUntil(TimeSpan.FromSeconds(30),
                () => firstStore.Count == 2 && secondStore.Count == 2);

            print("Alice's store", firstStore);
            print("Bob's store", secondStore);

            first.StopUpdate();
            second.StopUpdate();
            Console.WriteLine(shared ? "both stores hold both scores" : "the scores were not shared in time");
            return shared ? 0 : 1;
        }

        private static KeyValueStore signInWithScore(PlayerIndex index, string gamertag, int score)
        {
            SignedInGamer.SignIn(index, gamertag);
            var store = new KeyValueStore("1.0");
            // The key is the gamertag and the data is, for example, "Alice\n120000\n"; print turns
            // this into "Alice 120000 ".
            store.Put(gamertag, gamertag + "\n" + score + "\n");
            return store;
        }

        private static bool waitUntil(TimeSpan timeout, Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked only after the condition fails, so the condition always
                // runs at least once. A wait can overrun by up to one 100 ms sleep.
                if (watch.Elapsed > timeout)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static void print(string title, KeyValueStore store)
        {
            Console.WriteLine(title + ":");
            foreach (var pair in store.GetStore())
                Console.WriteLine("  {0} (version {1}): {2}", pair.Key, pair.Value.Version,
                    pair.Value.Data.Replace("\n", " "));
        }
    }
}
