// Stand-in for XNA's Microsoft.Xna.Framework.Net (network sessions over Xbox LIVE and system link),
// which MonoGame lacks. Not a rebuild of that service: sessions live in this process only. Sessions
// hosted in the process are found by every finder in it; create and join take the first signed-in
// local gamer who is in no session yet; data is queued per gamer; GamerJoined and SessionEnded are
// raised in Update(). Begin* calls complete at once (callback and state are not used). Only the
// members the DistributedStorage library calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch,
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    public enum SendDataOptions
    {
        ReliableInOrder,
    }

    /// <summary>
    /// One gamer's view of a session: the host's own, or one per joined gamer. No session ever
    /// starts playing, so a session is in the lobby until its host leaves, then it has ended.
    /// </summary>
    public class NetworkSession : IDisposable
    {
        // Every session of the process that is not disposed yet; one lock guards all sessions.
        private static readonly object sync = new object();
        private static readonly List<NetworkSession> sessions = new List<NetworkSession>();

        private readonly NetworkSessionType type;
        private readonly int maxGamers;
        private readonly NetworkSession host;
        private readonly List<NetworkSession> members = new List<NetworkSession>(); // host's only
        private readonly SignedInGamer signedInGamer;
        private readonly Dictionary<NetworkSession, NetworkGamer> gamers = new Dictionary<NetworkSession, NetworkGamer>();
        private readonly List<NetworkGamer> joined = new List<NetworkGamer>(); // announced by GamerJoined
        private bool endAnnounced;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; }
        public bool IsDisposed { get; private set; }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers
        {
            get { lock (sync) return joined.FindAll(gamer => !gamer.IsLocal).AsReadOnly(); }
        }

        public NetworkSessionState SessionState
        {
            get { lock (sync) return host.IsDisposed ? NetworkSessionState.Ended : NetworkSessionState.Lobby; }
        }

        // Called under the lock.
        private NetworkSession(NetworkSessionType type, int maxGamers, NetworkSession host)
        {
            for (var index = PlayerIndex.One; index <= PlayerIndex.Four && signedInGamer == null; index++)
            {
                var gamer = Gamer.SignedInGamers[index];
                if (gamer != null && !sessions.Exists(session => session.signedInGamer == gamer))
                    signedInGamer = gamer;
            }
            if (signedInGamer == null)
                throw new InvalidOperationException("No signed-in gamer is free to take part in a session.");

            this.type = type;
            this.maxGamers = maxGamers;
            this.host = host ?? this;
            var localGamer = new LocalNetworkGamer(this, signedInGamer.Gamertag);
            gamers.Add(this, localGamer);
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(new[] { localGamer });
            this.host.members.Add(this);
            sessions.Add(this);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            object searchProperties, AsyncCallback callback, object asyncState)
        {
            lock (sync)
            {
                var found = new List<AvailableNetworkSession>();
                foreach (var session in sessions)
                {
                    if (session.host == session && session.type == sessionType)
                        found.Add(new AvailableNetworkSession(session, session.maxGamers - session.members.Count,
                            session.signedInGamer.Gamertag));
                }
                return Task.FromResult(new AvailableNetworkSessionCollection(found));
            }
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return ((Task<AvailableNetworkSessionCollection>)result).Result;
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            AsyncCallback callback, object asyncState)
        {
            lock (sync) return Task.FromResult(new NetworkSession(sessionType, maxGamers, null));
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return ((Task<NetworkSession>)result).Result;
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback,
            object asyncState)
        {
            lock (sync)
            {
                var host = availableSession.Host;
                if (host.IsDisposed || host.members.Count >= host.maxGamers)
                    throw new InvalidOperationException("The session has ended or is full.");
                return Task.FromResult(new NetworkSession(host.type, host.maxGamers, host));
            }
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return ((Task<NetworkSession>)result).Result;
        }

        /// <summary>
        /// Raises GamerJoined for every gamer not announced yet (this one and those already there
        /// included), and SessionEnded once the host has left.
        /// </summary>
        public void Update()
        {
            var arrived = new List<NetworkGamer>();
            bool ended;
            lock (sync)
            {
                foreach (var member in host.members)
                {
                    var gamer = GamerOf(member);
                    if (!joined.Contains(gamer))
                    {
                        joined.Add(gamer);
                        arrived.Add(gamer);
                    }
                }
                joined.RemoveAll(gamer => !host.members.Contains(gamer.Member));
                ended = host.IsDisposed && !endAnnounced;
                endAnnounced |= ended;
            }

            foreach (var gamer in arrived)
                GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
            if (ended)
                SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs());
        }

        /// <summary>
        /// Leaves the session; when the host leaves, the session ends for everyone in it.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                IsDisposed = true;
                host.members.Remove(this);
                sessions.Remove(this);
            }
        }

        /// <summary>
        /// This session's gamer for the member who takes part through the given session.
        /// </summary>
        internal NetworkGamer GamerOf(NetworkSession member)
        {
            lock (sync)
            {
                NetworkGamer gamer;
                if (!gamers.TryGetValue(member, out gamer))
                {
                    gamer = new NetworkGamer(this, member, member.signedInGamer.Gamertag);
                    gamers.Add(member, gamer);
                }
                return gamer;
            }
        }
    }

    public class AvailableNetworkSession
    {
        internal NetworkSession Host { get; }
        public int OpenPublicGamerSlots { get; }
        public string HostGamertag { get; }

        internal AvailableNetworkSession(NetworkSession host, int openPublicGamerSlots, string hostGamertag)
        {
            Host = host;
            OpenPublicGamerSlots = openPublicGamerSlots;
            HostGamertag = hostGamertag;
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions) { }

        public void Dispose()
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        /// <summary>
        /// The session through which this gamer takes part.
        /// </summary>
        internal NetworkSession Member { get; }

        /// <summary>
        /// The session this gamer is seen from.
        /// </summary>
        public NetworkSession Session { get; }

        public bool IsLocal { get { return Member == Session; } }

        internal NetworkGamer(NetworkSession session, NetworkSession member, string gamertag)
        {
            Session = session;
            Member = member;
            Gamertag = gamertag;
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        // Packets sent to this gamer: the sender's session and the data.
        private readonly Queue<KeyValuePair<NetworkSession, byte[]>> inbox =
            new Queue<KeyValuePair<NetworkSession, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, string gamertag) : base(session, session, gamertag) { }

        public bool IsDataAvailable
        {
            get { lock (inbox) return inbox.Count > 0; }
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            var packet = new KeyValuePair<NetworkSession, byte[]>(Session, data.TakeData());
            var recipientInbox = recipient.Member.LocalGamers[0].inbox;
            lock (recipientInbox) recipientInbox.Enqueue(packet);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkSession, byte[]> packet;
            lock (inbox) packet = inbox.Dequeue();
            data.Load(packet.Value);
            sender = Session.GamerOf(packet.Key);
            return packet.Value.Length;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; }

        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        /// <summary>
        /// The data written so far; the writer is empty again afterwards, as after XNA's SendData.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            var stream = (MemoryStream)OutStream;
            var data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        /// <summary>
        /// Replaces the reader's content with a received packet, read from its start.
        /// </summary>
        internal void Load(byte[] data)
        {
            var stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
