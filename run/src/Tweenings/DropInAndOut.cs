/*
 * Combines two Drop tweens into one value, the in drop minus the out drop. Enter restarts the in
 * drop and zeroes the out drop. Leave holds the in side at yBorder with an EmptyDrop and starts an
 * out drop whose border is 20 further. Update must advance both drops each frame.
 */
using Microsoft.Xna.Framework;

namespace run.Tweenings {
    internal class DropInAndOut {

        private readonly float speed, yBorder, sinAmplitude;
        private Drop dropIn, dropOut;
        public float Value { get { return dropIn.Value - dropOut.Value; } }

        public DropInAndOut(float speed, float yBorder, float sinAmplitude) {
            this.speed = speed;
            this.yBorder = yBorder;
            this.sinAmplitude = sinAmplitude;
            dropIn = new Drop(speed, yBorder, sinAmplitude);
            dropOut = new Drop(speed, yBorder, sinAmplitude);
        }


        public void Update(float timeFactor) {
            dropIn.Update(timeFactor);
            dropOut.Update(timeFactor);
        }

        public void Enter() {
            dropIn = new Drop(speed, yBorder, sinAmplitude);
            dropOut = new EmptyDrop(0);
        }
        public void Leave() {
            dropIn = new EmptyDrop(yBorder);
            dropOut = new Drop(speed, yBorder + 20, sinAmplitude);
        }
    }
}
