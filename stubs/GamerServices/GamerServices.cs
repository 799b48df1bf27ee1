// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the console's sign-in and marketplace
// service), which MonoGame lacks. Not a rebuild of that service: it signs in local profiles, keeps
// the game a trial (unpaid) and never buys. Only the members the game and the library call, plus
// SignIn, SignOut and AddFriend for tests and the library's example.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// No guide overlay is ever shown: every dialog of this stand-in closes at once.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// On by default, so the game answers as an unpaid trial; only a test's own call turns it off.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>
        /// Signs in a local profile at PlayerIndex.One whose gamertag is the OS user name.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                SignedInGamer.SignIn(PlayerIndex.One, Environment.UserName);
        }

        /// <summary>
        /// The marketplace closes without a purchase: the game stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>
        /// Null when nobody is signed in at that index.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { lock (gamers) return gamers[(int)index]; }
            internal set { lock (gamers) gamers[(int)index] = value; }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamer : Gamer
    {
        private readonly List<FriendGamer> friends = new List<FriendGamer>();

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return true; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        private SignedInGamer(PlayerIndex index, string gamertag)
        {
            PlayerIndex = index;
            Gamertag = gamertag;
        }

        public FriendCollection GetFriends()
        {
            lock (friends) return new FriendCollection(new List<FriendGamer>(friends));
        }

        public void AddFriend(string gamertag)
        {
            lock (friends) friends.Add(new FriendGamer(gamertag));
        }

        /// <summary>
        /// Signs a profile in at the index, signed in to LIVE with online and purchase privileges.
        /// </summary>
        public static SignedInGamer SignIn(PlayerIndex index, string gamertag)
        {
            var gamer = new SignedInGamer(index, gamertag);
            SignedInGamers[index] = gamer;
            return gamer;
        }

        /// <summary>
        /// Signs out whoever is at the index and raises SignedOut.
        /// </summary>
        public static void SignOut(PlayerIndex index)
        {
            var gamer = SignedInGamers[index];
            if (gamer == null)
                return;
            SignedInGamers[index] = null;
            SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag)
        {
            Gamertag = gamertag;
        }
    }

    public class FriendCollection : ReadOnlyCollection<FriendGamer>
    {
        internal FriendCollection(IList<FriendGamer> friends) : base(friends) { }
    }

    /// <summary>
    /// Keeps the game's component list as in XNA; this stand-in has nothing to pump.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
