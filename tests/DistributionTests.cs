using System;
using System.Diagnostics;
using System.Threading;
using DistributedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sharing through the library's own DistributionSession, in this process. A session hosts
    /// only after 20 to 29 seconds of finding none, so the sharing test waits that long.
    /// </summary>
    [Collection("Gamers")]
    public class DistributionTests
    {
        private static bool waitUntil(double seconds, Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static int hostedSessions()
        {
            var found = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null);
            using (var sessions = NetworkSession.EndFind(found))
                return sessions.Count;
        }

        private static KeyValueStore store(string version, params string[] puts)
        {
            var store = new KeyValueStore(version);
            foreach (var put in puts)
                store.Put(put.Split('=')[0], put.Split('=')[1]);
            return store;
        }

        /// <summary>
        /// Stops the session and tells how long that took.
        /// </summary>
        private static TimeSpan stop(DistributionSession session)
        {
            var watch = Stopwatch.StartNew();
            session.StopUpdate();
            return watch.Elapsed;
        }

        [Fact]
        public void SessionsTakeNewerEntriesOnlyRefuseAnotherStoreVersionAndStopPromptly()
        {
            SignedInGamer.SignIn(PlayerIndex.One, "Host");
            SignedInGamer.SignIn(PlayerIndex.Two, "Joiner");
            SignedInGamer.SignIn(PlayerIndex.Three, "Stranger");
            // "a" is newer at the joiner, "b" at the host; the stranger's "a" is newest of all but
            // its store has another version string.
            var hostStore = store("1.0", "a=a0", "b=b0", "b=b1", "h=h0");
            var joinerStore = store("1.0", "a=a0", "a=a1", "b=b0", "j=j0");
            var strangerStore = store("2.0", "a=a0", "a=a1", "a=a2", "s=s0");
            var host = new DistributionSession(hostStore);
            var joiner = new DistributionSession(joinerStore);
            var stranger = new DistributionSession(strangerStore);
            try
            {
                host.StartUpdate(PlayerIndex.One);
                Assert.True(waitUntil(60, () => hostedSessions() == 1), "the first session hosts");
                joiner.StartUpdate(PlayerIndex.Two);
                stranger.StartUpdate(PlayerIndex.Three);
                Assert.True(waitUntil(30, () => hostStore.Count == 4 && joinerStore.Count == 4), "the stores share");
                Thread.Sleep(1000); // the stranger's challenges are answered (or not) by now

                foreach (var shared in new[] { hostStore.GetStore(), joinerStore.GetStore() })
                {
                    Assert.Equal("a1", shared["a"].Data);
                    Assert.Equal("b1", shared["b"].Data);
                    Assert.Equal("h0", shared["h"].Data);
                    Assert.Equal("j0", shared["j"].Data);
                }
                Assert.Equal(2, strangerStore.Count);
                Assert.Equal("a2", strangerStore.GetStore()["a"].Data);

                // The host hosts, the others are in its session: each stop ends its thread at once.
                Assert.True(stop(joiner) < TimeSpan.FromSeconds(2));
                Assert.True(stop(host) < TimeSpan.FromSeconds(2));
                Assert.True(stop(stranger) < TimeSpan.FromSeconds(2));
                Assert.Equal(0, hostedSessions());
            }
            finally
            {
                host.StopUpdate();
                joiner.StopUpdate();
                stranger.StopUpdate();
                SignedInGamer.SignOut(PlayerIndex.One);
                SignedInGamer.SignOut(PlayerIndex.Two);
                SignedInGamer.SignOut(PlayerIndex.Three);
            }
        }

        [Fact]
        public void StopWhileSearchingEndsTheThreadAtOnceWithoutHosting()
        {
            SignedInGamer.SignIn(PlayerIndex.One, "Searcher");
            var session = new DistributionSession(new KeyValueStore("1.0"));
            try
            {
                session.StartUpdate(PlayerIndex.One);
                Thread.Sleep(500);
                session.StartUpdate(PlayerIndex.One); // stops the first thread before starting again
                Thread.Sleep(500);

                Assert.True(stop(session) < TimeSpan.FromSeconds(1));
                Assert.Equal(0, hostedSessions());
            }
            finally
            {
                session.StopUpdate();
                SignedInGamer.SignOut(PlayerIndex.One);
            }
        }
    }
}
