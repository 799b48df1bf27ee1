using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using run.Animations;
using run.Tweenings;

namespace run.Menus
{
    /// <summary>
    /// Shows a dropping background while a worker thread preloads content, then waits for Start to
    /// be pressed.
    /// </summary>
    class LoadingScreenState : GameState
    {
        public override float TargetVolume
        {
            get { return 0.0f; }
        }

        public override float FadeSpeed
        {
            get { return 0.6f; }
        }

        public event LoadingScreenDoneCallback Done;

        public override bool ForegroundIfPrevious
        {
            get { return true; }
        }

        private readonly ContentManager content;

        private readonly Texture2D background;
        private readonly Animation stuff;
        private readonly Drop backgroundEnter;
        private readonly Drop backgroundLeave;
        private readonly Drop stuffEnter;
        private readonly Drop stuffLeave;

        private readonly System.Threading.Thread loadingThread;

        /// <summary>
        /// Written by the loading thread and read by Update without a lock; volatile, so the assets
        /// loaded before it is set are seen once it reads true.
        /// </summary>
        private volatile bool loadingDone = false;

        private readonly DropButtonHint startButton;

        private readonly SoundEffect activateSound;

        private bool done = false;

        public LoadingScreenState(ContentManager content)
        {
            this.content = content;

            background = content.Load<Texture2D>("loading_bg");
            stuff = new Animation(content, 0.3f, 0.0f, true, "loading1", "loading2");

            // The thread is created before Start is called at the end of the constructor, so
            // loadStuff can read the loadingThread field.
            loadingThread = new System.Threading.Thread(loadStuff);

            // The drops descend to 720 and 1290, matching the -720 and -1280 offsets in Draw:
            // enter slides the art fully on screen, and leave slides it on past the opposite edge.
            backgroundEnter = new Drop(1500, 720, 0);
            stuffEnter = new Drop(1700, 1290, 20);
            backgroundLeave = new Drop(1500, 720, 0);
            stuffLeave = new Drop(1700, 1290, 20);

            startButton = new DropButtonHint(content, "loading_start", "loading_a", true);
            activateSound = content.Load<SoundEffect>("menu_accept");

            loadingThread.Start();
        }

        /// <summary>
        /// Every asset name the game loads; the loading thread preloads all of them.
        /// </summary>
        private readonly string[] textures = new string[]{
"1_1",
"1_2",
"2_1",
"2_2",
"3_1",
"3_2",
"a1",
"a2",
"background1",
"background2",
"bg_menu",
"bg_splashscreen",
"buyme_a1",
"buyme_a2",
"buyme_b1",
"buyme_b2",
"buyme_bg",
"buyme_buyit1",
"buyme_buyit2",
"buyme_nowai1",
"buyme_nowai2",
"buyme_scroll",
"buyme_scrolltext",
"buyme_stuff1",
"buyme_stuff2",
"chopper1",
"chopper2",
"chopper_bg1",
"chopper_bg2",
"chopper_bg3",
"clouds1",
"clouds2",
"clouds3",
"credits1",
"credits2",
"credits_b1",
"credits_b2",
"credits_back1",
"credits_back2",
"death_bg",
"death_highscores1",
"death_highscores2",
"death_mainmenu1",
"death_mainmenu2",
"death_omgdead1",
"death_omgdead2",
"death_retry1",
"death_retry2",
"devlogo",
"door1",
"door2",
"fg_menu",
"fg_menu_choppers",
"fg_splashscreen",
"fg_splashscreen_choppers",
"floor1",
"floor2",
"floor3",
"gettothachoppa1",
"gettothachoppa2",
"head1",
"head2",
"head_special1",
"head_special2",
"headless1",
"headless2",
"headless_special1",
"headless_special2",
"highscore_bar",
"highscores_a1",
"highscores_a2",
"highscores_b1",
"highscores_b2",
"highscores_back1",
"highscores_back2",
"highscores_friendscores1",
"highscores_friendscores2",
"highscores_globalscores1",
"highscores_globalscores2",
"highscores_localscores1",
"highscores_localscores2",
"highscores_scoreboard",
"highscores_tofriendscores1",
"highscores_tofriendscores2",
"highscores_toglobalscores1",
"highscores_toglobalscores2",
"highscores_tolocalscores1",
"highscores_tolocalscores2",
"highscores_toownscore1",
"highscores_toownscore2",
"highscores_totop10_1",
"highscores_totop10_2",
"highscores_unlock1",
"highscores_unlock2",
"highscores_unlock_x1",
"highscores_unlock_x2",
"highscores_x1",
"highscores_x2",
"knight1",
"knight2",
"knight_power1",
"knight_power2",
"legs1",
"legs2",
"loading1",
"loading2",
"loading_a1",
"loading_a2",
"loading_bg",
"loading_start1",
"loading_start2",
"logo_splashscreen",
"ls1",
"ls2",
"main_rotor",
"main_rotor_bg",
"menu_buy1",
"menu_buy2",
"menu_buy_selected1",
"menu_buy_selected2",
"menu_credits1",
"menu_credits2",
"menu_credits_selected1",
"menu_credits_selected2",
"menu_highscores1",
"menu_highscores2",
"menu_highscores_selected1",
"menu_highscores_selected2",
"menu_offlinemessage",
"menu_quit1",
"menu_quit2",
"menu_quit_selected1",
"menu_quit_selected2",
"menu_start1",
"menu_start2",
"menu_start_selected1",
"menu_start_selected2",
"mine1",
"mine2",
"mine3",
"mine_explosion1",
"mine_explosion2",
"missile1",
"missile2",
"missile3",
"missile_explosion1",
"missile_explosion2",
"multiplier_message1",
"multiplier_message2",
"not_allowed",
"melletec_active1",
"melletec_active2",
"melletec_pup1",
"melletec_pup2",
"offlinemessage",
"orb_melletec1",
"orb_melletec2",
"orb_orange1",
"orb_orange2",
"orb_purple1",
"orb_purple2",
"pause",
"pause_mainmenu1",
"pause_mainmenu2",
"pause_mainmenu_selected1",
"pause_mainmenu_selected2",
"pause_resume1",
"pause_resume2",
"pause_resume_selected1",
"pause_resume_selected2",
"player_death_legs1",
"player_death_legs2",
"player_death_torso1",
"player_death_torso2",
"player_jump",
"player_run1",
"player_run2",
"player_run3",
"player_run4",
"player_run5",
"player_run6",
"player_shoot1",
"player_shoot2",
"player_shoot3",
"player_shoot4",
"player_shoot5",
"player_shoot6",
"player_slide",
"pressstart1",
"pressstart2",
"rear_rotor",
"rear_rotor_bg",
"rightzombie1",
"rightzombie1_special",
"rightzombie2",
"rightzombie2_special",
"rightzombie3",
"rightzombie3_special",
"rightzombie4",
"rightzombie4_special",
"rightzombie5",
"rightzombie5_special",
"rightzombie6",
"rightzombie6_special",
"score0_1",
"score0_2",
"score1_1",
"score1_2",
"score2_1",
"score2_2",
"score3_1",
"score3_2",
"score4_1",
"score4_2",
"score5_1",
"score5_2",
"score6_1",
"score6_2",
"score7_1",
"score7_2",
"score8_1",
"score8_2",
"score9_1",
"score9_2",
"scoretext1",
"scoretext2",
"shell1",
"shell2",
"smoke1_1",
"smoke1_2",
"smoke1_3",
"smoke2_1",
"smoke2_2",
"smoke2_3",
"spark1",
"spark2",
"spark3",
"spark4",
"spark5",
"star1",
"star2",
"star3",
"star4",
"star5",
"teh_rulor1",
"teh_rulor2",
"torso1",
"torso2",
"x1",
"x2",
"y1",
"y2",
"yay",
"zombie1",
"zombie2",
"zombie3",
"zombie4",
"zombie5",
"zombie6",
        };

        private readonly string[] sounds = new string[]{
            "death_piano",
"explosion",
"gun",
"heartbeat",
"knight_power",
"menu_accept",
"menu_navigate",
"melletec_pup",
"splat",
"yaysound"
        };

        private readonly string[] songs = new string[]{
            "track"
        };

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
        {
            stuff.Update(timeFactor);
            backgroundEnter.Update(timeFactor);
            stuffEnter.Update(timeFactor);
            startButton.Update(timeFactor);

            // Leave animations start only after the start press, because done is set there.
            if (done == true)
            {
                backgroundLeave.Update(timeFactor);
                stuffLeave.Update(timeFactor);

                startButton.Leave();
            }

            // Once done is set, the button stays leaving and a second press is not taken.
            if (loadingDone == true && done == false)
            {
                startButton.Enter();
                if (controls.HasKeyBeenPressed(Keys.Enter) == true || controls.HasButtonBeenPressed(Buttons.A) == true)
                {
                    activateSound.Play();
                    // Throws if no Done handler was added, because Done has no default delegate.
                    Done();
                    done = true;
                }
            }
        }

        private void loadStuff()
        {
            // Pins the loader to hardware thread 3 so it stays off the main thread's core;
            // SetProcessorAffinity exists only on the Xbox build of XNA.
#if XBOX
            loadingThread.SetProcessorAffinity(new int[] { 3 });
#endif

            // Loading through the shared ContentManager caches each asset, so later loads of the
            // same name return the preloaded instance.
            foreach (string texture in textures)
            {
                content.Load<Texture2D>(texture);
            }

            foreach (string sound in sounds)
            {
                content.Load<SoundEffect>(sound);
            }

            foreach (string song in songs)
            {
                content.Load<Song>(song);
            }

            loadingDone = true;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 backgroundPosition = new Vector2(0, -720 + backgroundEnter.Value - backgroundLeave.Value);
            spriteBatch.Draw(background, backgroundPosition, Color.White);

            Vector2 stuffPosition = new Vector2(-1280 + stuffEnter.Value - stuffLeave.Value, 0);
            stuff.Draw(spriteBatch, stuffPosition);

            startButton.Draw(spriteBatch);
        }
    }
}
