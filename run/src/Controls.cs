/*
 * Tracks keyboard and gamepad state across frames so that callers can detect a press edge, meaning
 * input that went down since the previous frame, instead of input that is merely held. Update must
 * run once per frame before any query. It moves the current snapshots into the previous slots and
 * then polls fresh ones, reading the gamepad of CurrentPlayer. HasStartBeenPressed is the only
 * place that sets CurrentPlayer, and that choice then steers later gamepad polling and the friend
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace run {
    internal class Controls {

        /// <summary>
        /// A thumbstick counts as moved only once its Y value passes ±0.4, so small drift around
        /// the centre is ignored.
        /// </summary>
        private const float StickMovedThreshold = 0.4f;

        public PlayerIndex CurrentPlayer { get; private set; }

        public GamePadState PrevGamePadState { get; private set; }
        public GamePadState GamePadState { get; private set; }

        public KeyboardState PrevKeyboardState { get; private set; }
        public KeyboardState KeyboardState { get; private set; }

        /// <summary>
        /// Polls the pad fresh instead of using the cached snapshot, so it reports the connection
        /// at call time rather than at the last Update.
        /// </summary>
        public bool ControllerConnected { get { return GamePad.GetState(CurrentPlayer).IsConnected; } }


        /// <summary>
        /// Copying before polling is what makes the edge checks work. Calling Update twice in one
        /// frame would make both snapshots equal, and any press in that frame would be lost.
        /// </summary>
        public void Update() {
            PrevKeyboardState = KeyboardState;
            KeyboardState = Keyboard.GetState();

            PrevGamePadState = GamePadState;
            GamePadState = GamePad.GetState(CurrentPlayer);
        }

        public bool HasKeyBeenPressed(Keys key) {
            return KeyboardState.IsKeyDown(key) && PrevKeyboardState.IsKeyUp(key);
        }

        public bool HasButtonBeenPressed(Buttons button) {
            return GamePadState.IsButtonDown(button) && PrevGamePadState.IsButtonUp(button);
        }

        /// <summary>
        /// Scans pads One to Four and takes the first one with Start, A or X held. These are level
        /// checks, not edges, so the method returns true on every frame the button stays down. For
        /// example, if only pad Three holds A, then player and CurrentPlayer both become Three.
        /// </summary>
        public bool HasStartBeenPressed(out PlayerIndex player) {
            PlayerIndex? maybePlayer = null;
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; ++i) {
                if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(i).Buttons.A == ButtonState.Pressed ||
                    GamePad.GetState(i).Buttons.X == ButtonState.Pressed) {
                    maybePlayer = i;
                    break;
                }
            }
            // When no pad matched, player falls back to 0, which is PlayerIndex.One. Keyboard
            // Enter alone therefore makes pad One the current player.
            player = maybePlayer ?? 0;
            var hasBeenPressed = maybePlayer.HasValue || KeyboardState.IsKeyDown(Keys.Enter);
            if (hasBeenPressed) {
                CurrentPlayer = player;
            }
            return hasBeenPressed;
        }

        /// <summary>
        /// Fires only on the frame the stick crosses the threshold. For example, a previous Y of
        /// -0.2 and a current Y of -0.5 gives true; on the next frame the previous Y is -0.5, so it
        /// gives false.
        /// </summary>
        public bool LeftThumbstickDown() {
            return GamePadState.ThumbSticks.Left.Y < -StickMovedThreshold && PrevGamePadState.ThumbSticks.Left.Y > -StickMovedThreshold;
        }
        public bool LeftThumbstickUp() {
            return GamePadState.ThumbSticks.Left.Y > StickMovedThreshold && PrevGamePadState.ThumbSticks.Left.Y < StickMovedThreshold;
        }

        public List<string> GetFriendGamerTags() {
            var gamer = Gamer.SignedInGamers[CurrentPlayer];
            // An empty list, not null, comes back when no gamer is signed in at that index or the
            // gamer is not on Live.
            if (gamer == null || !gamer.IsSignedInToLive) return new List<string>(0);
            var friends = gamer.GetFriends();
            return friends.Select(friend => friend.Gamertag).ToList();
        }
    }
}
