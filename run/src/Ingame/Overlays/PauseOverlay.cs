/*
 * The pause screen: a full-screen texture with a two-entry menu for resuming or going back to the
 * main menu. It sets the target volume to 0.2, hides the HUD, stops everything and does not allow
 * pausing again. Menu choices go out through the ContinueGame and BackToMainMenu events, which
 * start with empty handlers so they can be invoked without a null check. FirstFrame is set from
 * outside.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Menus;

namespace run.Ingame.Overlays
{
    class PauseOverlay : Overlay
    {
        readonly Texture2D tex;
        readonly Menu pauseMenu;
        bool pressedBackToMainMenu;

        public event System.Action BackToMainMenu = () => { };

        public event System.Action ContinueGame = () => { };

        public override bool CanPause
        {
            get { return false; }
        }

        public PauseOverlay(ContentManager content)
        {
            tex = content.Load<Texture2D>("pause");

            pauseMenu = new Menu(onResume, content);
            pauseMenu.AddEntry(new MenuEntry(content, "pause_resume", onResume));
            pauseMenu.AddEntry(new MenuEntry(content, "pause_mainmenu", onBackToMainMenu));
        }

        void onResume()
        {
            ContinueGame.Invoke();
        }

        void onBackToMainMenu()
        {
            // Once this flag is set, Draw shows only the texture and no longer the menu. Nothing
            // in this class clears the flag.
            pressedBackToMainMenu = true;
            BackToMainMenu.Invoke();
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
        {
            // An update flagged as the first one only clears the flag, so the menu starts reading
            // input on the next update.
            if (FirstFrame)
            {
                FirstFrame = false;
                return;
            }

            pauseMenu.Update(timeFactor, controls);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(tex, Vector2.Zero, Color.White);

            if(!pressedBackToMainMenu)
                pauseMenu.Draw(spriteBatch, new Vector2(640, 300));
        }

        public override float TargetVolume
        {
            get { return 0.2f; }
        }

        public override bool ShowHud
        {
            get { return false; }
        }

        public override StopGame StopGame
        {
            get { return StopGame.StopEverything; }
        }

        public bool FirstFrame { get; set; }
    }
}
