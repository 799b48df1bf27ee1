/*
 * Shows a two-texture animation that cross-fades smoothly and slides in horizontally while looping
 * music tracks play. The HUD and pausing stay available, and the game is not stopped. Hide slides
 * the overlay back out, resets the reported volume to 1 and stops the loops. The finalizer stops
 * the loops too if Hide never ran.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using run.Tweenings;

namespace run.Ingame.Overlays
{
    internal class BonusOverlay : Overlay
    {
        private readonly float leftPosX;
        private float targetVolume;
        private Tweening1D posX;
        private Animation anim;
        private List<SoundEffectInstance> sounds;

        public override float TargetVolume { get { return targetVolume; } }
        public override bool ShowHud { get { return true; } }
        public override bool CanPause { get { return true; } }

        public override StopGame StopGame { get { return StopGame.StopNothing; } }

        public BonusOverlay(ContentManager content, string[] texpath, string[] musicLoops, float targetVolume)
        {
            this.targetVolume = targetVolume;
            // Only texpath[0] and texpath[1] are used, so an array with fewer than two entries
            // throws.
            anim = new Animation(content, 0.3f, 0, true, texpath[0], texpath[1]);
            // For a frame 400 wide, leftPosX is -200. Draw adds it to posX, so at posX equal to
            // leftPosX the frame spans -400 to 0, off the left edge. At posX 640 the frame is
            // centered on 640.
            leftPosX = -anim.CurrentFrame.Width / 2f;
            // The middle value always reduces to 640, whatever the frame width.
            posX = new Drop(1000, 640 - (anim.CurrentFrame.Width / 2f) - leftPosX, 20); 
            sounds = musicLoops.Select(s =>
                {
                    SoundEffectInstance sound = content.Load<SoundEffect>(s).CreateInstance();
                    sound.IsLooped = true;
                    // The loops play as soon as the overlay is constructed, before it is first
                    // drawn.
                    sound.Play();
                    return sound;
                }).ToList();
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
        {
            anim.Update(timeFactor);
            posX.Update(timeFactor);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            anim.Draw(spriteBatch, new Vector2(posX.Value + leftPosX, 190));
        }

        public void Hide()
        {
            posX = new Linear(1000, posX.Value, leftPosX);
            targetVolume = 1;
            stopSounds();
        }

        ~BonusOverlay()
        {
            stopSounds();
        }

        private void stopSounds()
        {
            if (sounds != null)
            {
                foreach (var sound in sounds)
                {
                    if (sound.State != SoundState.Stopped)
                    {
                        sound.Stop();
                    }
                }
            }
            // Clearing the list makes any later call, such as the finalizer's after Hide, do
            // nothing.
            sounds = null;
        }
    }
}
