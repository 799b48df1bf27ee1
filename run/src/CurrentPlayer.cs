/*
 * Remembers which controller index the active player uses and answers sign-in and privilege
 * questions by looking that index up in the XNA signed-in gamer collection. SetPlayerIndex has to
 * run before IsPlayerSignedIn or PlayerIndex is read, since both cast the stored nullable index
 * directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace run
{
    class CurrentPlayer
    {
        private PlayerIndex? playerIndex;

        /// <summary>
        /// Yields null while no index has been set, so PlayerOnline and PlayerCanBuy report false
        /// rather than looking up a gamer.
        /// </summary>
        private SignedInGamer CurrentGamer
        {
            get {
                if (playerIndex == null) {
                    return null;
                }
                return Gamer.SignedInGamers[(PlayerIndex)playerIndex];
            }
        }

        public bool PlayerOnline
        {
            get { return CurrentGamer != null && CurrentGamer.IsSignedInToLive && CurrentGamer.Privileges.AllowOnlineSessions; }
        }

        public bool PlayerCanBuy
        {
            get { return CurrentGamer != null && CurrentGamer.IsSignedInToLive && CurrentGamer.Privileges.AllowPurchaseContent; }
        }

        public bool IsPlayerSignedIn
        {
            get { return Gamer.SignedInGamers[(PlayerIndex)playerIndex] != null; }
        }

        public string GamerTag
        {
            get { return CurrentGamer.Gamertag; }
        }

        public PlayerIndex PlayerIndex
        {
            get { return (PlayerIndex)playerIndex; }
        }

        public void SetPlayerIndex(PlayerIndex index)
        {
            playerIndex = index;
        }
    }
}
