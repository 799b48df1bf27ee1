/*
 * A row of the score board holding its rank, gamer tag, score and whether it gets the highlight
 * bar; all are set once in the constructor and are read-only from outside.
 */
namespace run.Menus
{
    class HighscoreScreenEntry
    {
        public int Position { get; private set; }
        public string GamerTag { get; private set; }
        public int Score { get; private set; }
        public bool Highlight { get; private set; }

        public HighscoreScreenEntry(int position, string gamerTag, int score, bool highlight)
        {
            Position = position;
            GamerTag = gamerTag;
            Score = score;
            Highlight = highlight;
        }
    }
}
