/*
 * Moves from 0 toward dest, waits for the pause, then runs a second tween from 0 to -dest. Value
 * is the sum of the two, so it returns to zero once both finish. Done and the onDone callback both
 * belong to the return tween, so they mark the end of the whole round trip.
 */
using System;
using Microsoft.Xna.Framework;

namespace run.Tweenings {
    internal class LinearAndBack : Tweening1D {
        private readonly Linear there, back;
        private float pause;
        private float value;
        private Action onDone;

        public override float Value {
            get { return value; }
        }

        public bool Done { get { return back.Done; } }

        public LinearAndBack(float dest, float speed, float pause, Action onDone) {
            this.pause = pause;
            there = new Linear(speed, dest);
            back = new Linear(-speed, 0, -dest, onDone);
            this.onDone = onDone;
        }
        public LinearAndBack(float dest, float speed, float pause) : this(dest, speed, pause, () => { }) { }

        public override void Update(float timeFactor) {
            there.Update(timeFactor);
            // The pause counts down only after the outward tween is done. With a pause of 0.5 and
            // a factor of 0.25, the return tween starts on the second update after that.
            if (there.Done) {
                pause -= timeFactor;
                if (pause <= 0) {
                    back.Update(timeFactor);
                }
            }
            value = there.Value + back.Value;
        }
    }
}
