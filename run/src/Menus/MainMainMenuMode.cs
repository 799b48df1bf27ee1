/*
 * A main menu page with five entries, each of which raises its own event when chosen. Enter and
 * Leave replace the horizontal slide tweens and the alpha tween for the offline warning. Update
 * advances those tweens and caches whether the player is online. Draw combines the tweens into a
 * menu offset and a warning alpha, and shows the warning only when the player is offline and the
 * game is not in trial mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using run.Tweenings;

namespace run.Menus {
    internal class MainMainMenuMode : MenuMode {
        private readonly Menu menu;
        private Drop menuEnter, menuLeave;
        private readonly Texture2D offlineWarning;
        private Tweening1D offlineWarningAlpha;
        private bool playerOnline;

        /// <summary>
        /// Empty default delegates let the entry lambdas raise these events even when nothing has
        /// subscribed.
        /// </summary>
        public event StateChangeCallback StartGame = delegate { };
        public event StateChangeCallback Credits = delegate { };
        public event StateChangeCallback Highscores = delegate { };
        public event StateChangeCallback Buy = delegate { };
        public event StateChangeCallback QuitGame = delegate { };

        public MainMainMenuMode(ContentManager content) {
            menu = new Menu(content);
            // The lambdas read the event when the entry is chosen, so handlers added after
            // construction are still called.
            menu.AddEntry(new MenuEntry(content, "menu_start", () => StartGame()));
            menu.AddEntry(new MenuEntry(content, "menu_highscores", () => Highscores()));
            menu.AddEntry(new MenuEntry(content, "menu_buy", () => Buy(), true));
            menu.AddEntry(new MenuEntry(content, "menu_credits", () => Credits()));
            menu.AddEntry(new MenuEntry(content, "menu_quit", () => QuitGame()));

            // Zero tweens keep Update and Draw working before the first Enter call replaces them.
            menuEnter = new Drop(0, 0, 0);
            menuLeave = new Drop(0, 0, 0);

            offlineWarning = content.Load<Texture2D>("offlinemessage");
            offlineWarningAlpha = new FloatingBetween(0, 0, 0);
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer, bool showing) {
            menu.Update(timeFactor, controls);
            menuEnter.Update(timeFactor);
            menuLeave.Update(timeFactor);
            offlineWarningAlpha.Update(timeFactor);
            // Cached here because Draw does not receive currentPlayer.
            playerOnline = currentPlayer.PlayerOnline;
        }

        public override void Draw(SpriteBatch spriteBatch) {
            // The menu's x offset is the enter tween minus the leave tween.
            var offset = new Vector2(menuEnter.Value - menuLeave.Value, 0);
            // In trial mode the menu sits 100 pixels higher (y 100 instead of 200), and the
            // offline warning is not drawn.
            var origin = new Vector2(-640, Guide.IsTrialMode ? 100 : 200) + offset;
            menu.Draw(spriteBatch, origin);
            if (!playerOnline && !Guide.IsTrialMode) {
                var color = new Color(1, 1, 1, offlineWarningAlpha.Value);
                // Centred on x 640, so a 400-wide texture starts at x 440.
                spriteBatch.Draw(offlineWarning,
                    new Vector2(640 - (offlineWarning.Width / 2f), 580),
                    color
                );
            }
        }

        public override void Enter() {
            menuEnter = new Drop(1200, 1300, 20);
            menuLeave = new Drop(0, 0, 0);
            offlineWarningAlpha = new FloatingBetween(0, 1, 2);
        }

        public override void Leave() {
            menuLeave = new Drop(menuLeave.Value + menuEnter.Value, 1280, 20);
            // Starts from the warning's current alpha, so the fade-out begins without a jump.
            offlineWarningAlpha = new Linear(1, offlineWarningAlpha.Value, 0);
        }
    }
}
