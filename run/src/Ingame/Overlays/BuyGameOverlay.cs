/*
 * Shows the buy-me menu as an overlay that stops the whole game, hides the HUD, blocks pausing and
 * lowers the target volume to 0.2. The menu is entered on construction; when it reports Done, the
 * overlay leaves it and raises GameOver if the game is still a trial, or Continue if it has been
 * bought.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using run.Menus;

namespace run.Ingame.Overlays
{
	class BuyGameOverlay : Overlay
	{
		readonly BuyMeMenuMode buyMenu;
		public override float TargetVolume { get { return 0.2f; } }
		public override bool ShowHud { get { return false; } }
		public override bool CanPause { get { return false; } }
		public override StopGame StopGame { get { return StopGame.StopEverything; } }

		public event Action GameOver = () => { };
		public event Action Continue = () => { };

		public bool FirstFrame { get; set; }

		public BuyGameOverlay(ContentManager content, CurrentPlayer currentPlayer)
		{
			buyMenu = new BuyMeMenuMode(content, currentPlayer);
			buyMenu.Done += onBuyMenuDone;
			buyMenu.Enter();
		}

		void onBuyMenuDone()
		{
			buyMenu.Leave();

			if (Guide.IsTrialMode)
			{
				GameOver();
			}
			else
			{
				Continue();
			}
		}

		public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
		{
			// When FirstFrame is set, one update is skipped and the flag clears itself, so the
			// menu gets no input on that frame.
			if (FirstFrame)
			{
				FirstFrame = false;
				return;
			}

			buyMenu.Update(timeFactor, controls, currentPlayer, true);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			buyMenu.Draw(spriteBatch);
		}
	}
}
