/*
 * Keeps a shared key-value store synchronized with other players over peer-to-peer network
 * sessions. A background thread runs in a loop: it searches for a joinable session for a limited
 * time, joins it or hosts its own, and pumps that session until it ends, empties, ages out or a
 * stop is requested. When a gamer joins, this side sends a "challenge" that carries its per-key
 * versions. The peer answers with a "delta" holding only the entries it has that are newer, and
 * the delta is merged into the store. The session, player index and stop flag are shared between
 * the public methods and the update thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using System.Threading;

namespace DistributedStorage
{
    public class DistributionSession
    {
        /// <summary>
        /// The same type is used for both finding and creating sessions, so searching instances can
        /// see hosting instances.
        /// </summary>
        private const NetworkSessionType ConnectionType = NetworkSessionType.PlayerMatch;

        private readonly TimeSpan lookForSessionTime;
        private readonly TimeSpan inSessionTime;

        private readonly KeyValueStore store;

        private PlayerIndex player;
        /// <summary>
        /// Set when a session is created or joined. `shouldDisconnect` compares it with
        /// `inSessionTime` to end a session after its time is up.
        /// </summary>
        private DateTime connectedAt;
        /// <summary>
        /// Raised by the `SessionEnded` event or by a failing `Update`, and reset to false at the
        /// start of each session in `findAndManageSession`.
        /// </summary>
        private bool disconnectMe;

        private Thread updateThread;
        /// <summary>
        /// Volatile so the update thread sees a stop set by `StopUpdate` on another thread.
        /// </summary>
        private volatile bool stopRequested;

        /// <summary>
        /// Index 0 works because both the search and the create ask for one local gamer per
        /// session.
        /// </summary>
        private LocalNetworkGamer getLocalGamer(NetworkSession session)
        {
            return session.LocalGamers[0];
        }

        public DistributionSession(KeyValueStore store)
        {
            this.store = store;

            Random rnd = new Random();
            inSessionTime = TimeSpan.FromMinutes(1.0 + rnd.NextDouble()); // 1 to 2 minutes in
            lookForSessionTime = TimeSpan.FromSeconds(20 + rnd.Next(10)); // 20 to 29 seconds looking
        }

        /// <summary>
        /// Repeats the search, with a 100 ms pause between attempts, until `lookForSessionTime`
        /// passes or a stop is requested. A found session is joined, and if none is found the
        /// instance hosts its own. If a join fails this returns null, and the update loop then
        /// starts a new search.
        /// </summary>
        public NetworkSession EstablishSession(PlayerIndex playerIndex)
        {
            Trace.WriteLine("looking for sessions...");

            this.player = playerIndex;

            var lookTime = DateTime.Now;
            while (DateTime.Now - lookTime < lookForSessionTime && !stopRequested)
            {
                try
                {
                    var futureSessions = NetworkSession.BeginFind(ConnectionType, 1, null, null, null);
                    // The asynchronous find is polled every 200 ms, so this blocks the calling
                    // thread until the find completes.
                    while (!futureSessions.IsCompleted)
                        Thread.Sleep(200);

                    using (var sessions = NetworkSession.EndFind(futureSessions))
                    {
                        if (sessions.Count > 0)
                        {
                            var networkSession = chooseBestSession(sessions);
                            if (networkSession != null) return joinSession(networkSession);
                        }
                    }
                }
                catch (Exception) // find probably failed
                {
                    // Any exception from the find ends the search early, and the method falls
                    // through to hosting.
                    break;
                }

                Thread.Sleep(100);
            }

            // When a stop is requested, null is returned instead of hosting, so the update loop
            // can exit.
            return stopRequested ? null : hostSession();
        }

        /// <summary>
        /// Skips sessions that are full and sessions hosted by this player. The first session
        /// hosted by a friend is chosen at once. Otherwise the session with the most open public
        /// slots wins, and ties keep the earlier one. Returns null if every session was skipped.
        /// </summary>
        private AvailableNetworkSession chooseBestSession(AvailableNetworkSessionCollection sessions)
        {
            AvailableNetworkSession result = null;

            // The friend list is fetched only when the player is signed in to Live. Otherwise it
            // stays null, and the friend check always fails.
            FriendCollection friends = (Gamer.SignedInGamers[player] != null
                                        && Gamer.SignedInGamers[player].IsSignedInToLive)
                                        ? Gamer.SignedInGamers[player].GetFriends()
                                        : null;

            int maxSlots = 0;
            foreach (var session in sessions)
            {
                if (session.OpenPublicGamerSlots == 0) // full
                    continue;

                if (Gamer.SignedInGamers[player] != null
                    && session.HostGamertag == Gamer.SignedInGamers[player].Gamertag) // that's me!
                    continue;

                if (isSessionHostedByFriend(session, friends))
                {
                    result = session;
                    break;
                }
                else if (session.OpenPublicGamerSlots > maxSlots)
                {
                    maxSlots = session.OpenPublicGamerSlots;
                    result = session;
                }
            }

            return result;
        }

        private NetworkSession hostSession()
        {
            NetworkSession networkSession = null;

            Trace.WriteLine("hosting session...");

            try
            {
                // Creates a session for one local gamer with room for up to 31 gamers.
                var futureSession = NetworkSession.BeginCreate(ConnectionType, 1, 31, null, null);
                while (!futureSession.IsCompleted)
                    Thread.Sleep(200);

                networkSession = NetworkSession.EndCreate(futureSession);

                connectedAt = DateTime.Now;
                registerCallbacks(networkSession);

                return networkSession;
            }
            catch (Exception)
            {
                // A failed create returns null. `findAndManageSession` then skips its pump loop,
                // and `updateLoop` searches again.
                return null;
            }
        }

        private NetworkSession joinSession(AvailableNetworkSession networkSession)
        {
            if (networkSession == null) return null;

            Trace.WriteLine("found good session. joining...");

            try
            {
                var futureSession = NetworkSession.BeginJoin(networkSession, null, null);
                while (!futureSession.IsCompleted)
                    Thread.Sleep(200);

                var joinedSession = NetworkSession.EndJoin(futureSession);
                connectedAt = DateTime.Now;
                registerCallbacks(joinedSession);

                return joinedSession;
            }
            catch (Exception) // join of the session probably failed
            {
                return null;
            }
        }

        private void registerCallbacks(NetworkSession session)
        {
            // `GamerJoined` is what starts the challenge exchange with each new gamer.
            session.GamerJoined += onGamerJoined;
            session.SessionEnded += onSessionEnded;
        }

        void onSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            disconnectMe = true;
        }

        private bool isSessionHostedByFriend(AvailableNetworkSession networkSession, FriendCollection friends)
        {
            if (friends == null) return false;

            foreach (FriendGamer friend in friends)
            {
                if (networkSession.HostGamertag == friend.Gamertag)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The lock is reentrant, so the nested `StopUpdate` call can take it again. It stops and
        /// joins any running thread before a new one starts.
        /// </summary>
        public void StartUpdate(PlayerIndex playerIndex)
        {
            lock (this)
            {
                StopUpdate();

                this.player = playerIndex;
                updateThread = new Thread(updateLoop);
                updateThread.Priority = ThreadPriority.Highest;
                updateThread.Start();
            }
        }

        /// <summary>
        /// Sets the stop flag, waits for the thread to leave its loops, and then clears the flag so
        /// a later `StartUpdate` is not stopped at once.
        /// </summary>
        public void StopUpdate()
        {
            lock (this)
            {
                if (updateThread != null)
                {
                    stopRequested = true;
                    updateThread.Join();
                    updateThread = null;
                    stopRequested = false;
                }
            }
        }

        /// <summary>
        /// Each pass is one full session lifetime: search or host, pump, leave. The loop then
        /// starts again immediately.
        /// </summary>
        private void updateLoop()
        {
            while (!stopRequested)
            {
                findAndManageSession(player);
            }
        }

        private void findAndManageSession(PlayerIndex player)
        {
            // `using` disposes the session on every exit from the pump loop. A null session is
            // allowed, and the loop body is then skipped.
            using (var networkSession = EstablishSession(player))
            {
                disconnectMe = false;
                while (networkSession != null && !disconnectMe && !shouldDisconnect(networkSession) && !stopRequested)
                {
                    // Each pass handles at most one incoming packet and then updates the session,
                    // about every 50 ms.
                    Thread.Sleep(50);
                    updateSessionInProgress(networkSession);

                    try
                    {
                        networkSession.Update();
                    }
                    catch (Exception)
                    {
                        disconnectMe = true;
                    }
                }
            }

            Trace.WriteLine("left session...");
        }

        /// <summary>
        /// Each packet starts with a string tag, "delta" or "challenge". Packets with other tags
        /// are read and dropped, and packets sent by a local gamer are ignored.
        /// </summary>
        private void updateSessionInProgress(NetworkSession session)
        {
            if (getLocalGamer(session).IsDataAvailable)
            {
                NetworkGamer sender;
                var reader = new PacketReader();
                getLocalGamer(session).ReceiveData(reader, out sender);
                if (sender.IsLocal) return;

                string msgType = reader.ReadString();
                if (msgType == "delta")
                {
                    onDeltaReceived(reader);
                }
                else if (msgType == "challenge")
                {
                    onChallenged(session, sender, reader);
                }
            }
        }

        private void onGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            challengeGamer(e.Gamer);
        }

        /// <summary>
        /// The challenge is the tag followed by `SerializeVersions` output: the store version, the
        /// key count, and a key and version for each entry, with no data. Send failures are
        /// swallowed.
        /// </summary>
        private void challengeGamer(NetworkGamer gamer)
        {
            Trace.WriteLine("challenging gamer...", gamer.Gamertag);

            var writer = new PacketWriter();
            writer.Write("challenge");
            store.SerializeVersions(writer);

            try
            {
                getLocalGamer(gamer.Session).SendData(writer, SendDataOptions.ReliableInOrder, gamer);
            }
            catch (Exception)
            {
            }
        }

        private void onDeltaReceived(PacketReader reader)
        {
            Trace.WriteLine("delta received...");
            // The reader is now placed after the tag, at the full `Serialize` output written by
            // `onChallenged`.
            var delta = new KeyValueStore(reader);
            // Only entries whose received version is higher than the local one, or whose key is
            // missing locally, replace local entries.
            store.UpdateWith(delta);
        }

        private void onChallenged(NetworkSession session, NetworkGamer gamer, PacketReader reader)
        {
            Trace.WriteLine("challenge received...");

            // The peer's store version must match exactly. Otherwise the challenge is ignored and
            // no delta is sent back.
            string version = reader.ReadString();
            if (version != store.StoreVersion)
            {
                Trace.WriteLine("challenge has invalid version, aborting...");
                return;
            }

            // This reads the key and version pairs that `SerializeVersions` wrote. A duplicate key
            // would make `Dictionary.Add` throw.
            var nKeys = reader.ReadInt32();
            var otherVersions = new Dictionary<string, int>();
            for (int i = 0; i < nKeys; i++)
            {
                otherVersions.Add(reader.ReadString(), reader.ReadInt32());
            }

            Trace.WriteLine("sending out delta");
            var writer = new PacketWriter();
            // For example, local {a:3, b:1} against remote {a:2} gives a delta holding a (3 > 2)
            // and b (missing on the remote side).
            var delta = store.GetDelta(otherVersions);

            writer.Write("delta");
            delta.Serialize(writer);

            try
            {
                getLocalGamer(session).SendData(writer, SendDataOptions.ReliableInOrder, gamer);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaves when the session has ended, when it is in the Playing state with no remote
        /// gamers, or once `inSessionTime` has passed since connecting. A lobby with no other
        /// gamers does not count as alone.
        /// </summary>
        private bool shouldDisconnect(NetworkSession networkSession)
        {
            bool isEnded = networkSession.SessionState == NetworkSessionState.Ended;
            bool isAlone = (networkSession.SessionState == NetworkSessionState.Playing)
                            && networkSession.RemoteGamers.Count == 0;
            bool isOld = DateTime.Now - this.connectedAt >= this.inSessionTime;

            return isEnded || isAlone || isOld;
        }
    }
}
