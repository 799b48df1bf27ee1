/*
 * Draws a label animation followed by a number built from per-digit animations, each digit 30
 * units wide, with left, center or right alignment. Update advances the label and all ten digit
 * animations so their frames keep cycling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using run.Animations;

namespace run.Ingame
{
    class ScoreCounter
    {
        public enum Alignment
        {
            Left,
            Center,
            Right
        }

        readonly Animation scoreText;
        readonly Animation[] numbers;

        float scoreTextWidth;

        public ScoreCounter(ContentManager content, params string[] scoreText)
        {
            this.scoreText = new Animation(content, 0.2f, 0f, true,
                scoreText);
            // The width is read once from the first frame and used for all later layout.
            scoreTextWidth = this.scoreText.CurrentFrame.Width;

            numbers = new Animation[10];
            for (int i = 0; i < 10; i++)
            {
                string prefix = string.Format("score{0:d}_", i);
                numbers[i] = new Animation(content, 0.2f, 0f, true,
                new string[] {
                    prefix + "1",
                    prefix + "2"
                });
            }
        }

        public void Update(float timeFactor)
        {
            scoreText.Update(timeFactor);
            for (int i = 0; i < numbers.Length; i++)
                numbers[i].Update(timeFactor);
        }

        public void Draw(SpriteBatch spriteBatch, int score, Vector2 position)
        {
            Draw(spriteBatch, score, position, Alignment.Left);
        }

        public void Draw(SpriteBatch spriteBatch, int score, Vector2 position,
            Alignment alignment)
        {
            // {0:d} gives plain decimal digits with no group separators.
            string scoreString = string.Format("{0:d}", score);

            // For centering, take score 1234 with a 100-wide label: 100 + 15 + 4*30 = 235, so the
            // label starts 117.5 left of position and the digits start 115 to the right of the
            // label.
            float totalWidth = scoreTextWidth + 15f + scoreString.Length*30;

            Vector2 scoreTextPosition = position;
            if (alignment == Alignment.Center)
                scoreTextPosition = scoreTextPosition
                    - new Vector2(totalWidth, 0f)/2f;
            else if (alignment == Alignment.Right)
                scoreTextPosition = scoreTextPosition
                    - new Vector2(scoreTextWidth, 0f);
            scoreText.Draw(spriteBatch, scoreTextPosition);
            
            // The centered layout keeps the number on the label's line. Left and right layouts put
            // it 70 below, and right alignment makes the digits end at position.X.
            if (alignment == Alignment.Center)
                scoreTextPosition = scoreTextPosition +
                    new Vector2(scoreTextWidth + 15f, 0f);
            else
                scoreTextPosition = position + new Vector2(0f, 70f);

            if (alignment == Alignment.Right)
                scoreTextPosition.X = position.X
                    - scoreString.Length*30;
            drawScoreNumber(spriteBatch, scoreTextPosition, scoreString);
        }

        void drawScoreNumber(SpriteBatch spriteBatch, Vector2 position,
            string scoreString)
        {
            Vector2 curPos = position;
            foreach (char c in scoreString)
            {
                // Expects digits only; for a negative score the '-' makes int.Parse throw a
                // FormatException.
                int number = int.Parse(c.ToString());
                numbers[number].Draw(spriteBatch, curPos);
                curPos = curPos + new Vector2(30f, 0f);
            }
        }
    }
}
