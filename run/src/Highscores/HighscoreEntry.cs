/*
 * A highscore record with value equality: two entries are equal when both the gamer tag and the
 * score match. The hash adds the hashes of the score and the tag, so equal entries hash alike. The
 * parameterless constructor leaves both properties at their defaults.
 */
namespace run.Highscores
{
    public class HighscoreEntry
    {
        public string GamerTag { get; set; }
        public int Score { get; set; }

        override public bool Equals(object obj)
        {
            HighscoreEntry entry = obj as HighscoreEntry;

            return entry != null && entry.GamerTag == GamerTag && entry.Score == Score;
        }

        override public int GetHashCode()
        {
            return Score.GetHashCode() + GamerTag.GetHashCode();
        }

        public HighscoreEntry() { }

        public HighscoreEntry(string gamerTag, int score)
        {
            GamerTag = gamerTag;
            Score = score;
        }
    }
}
