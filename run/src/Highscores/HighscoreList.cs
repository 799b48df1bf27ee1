/*
 * Keeps a high-score table sorted best first, loaded from text or merged from every entry of a
 * key-value store, and writes it back as text. The text format is alternating lines of gamer tag
 * and score, used for both reading and writing. Each load or add replaces or re-sorts the list and
 * then runs the registered update callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using DistributedStorage;

namespace run.Highscores
{
	class HighscoreList
	{
		private List<HighscoreEntry> scores;

		public ReadOnlyCollection<HighscoreEntry> Scores { get { return new ReadOnlyCollection<HighscoreEntry>(scores); } }

		private Action onScoresUpdated = () => { };

		public HighscoreList()
		{
			scores = new List<HighscoreEntry>();
		}

		public void LoadScores(string serializedScores)
		{
			scores = deserializeScores(serializedScores);
			onScoresUpdated();
		}

		public void LoadScores(KeyValueStore kvStore)
		{
			scores = deserializeScores(kvStore);
			onScoresUpdated();
		}

		public void AddScore(string gamerTag, int score)
		{
			scores.Add(new HighscoreEntry(gamerTag, score));
			scores.Sort(compareScoreEntry);
			onScoresUpdated();
		}

		private List<HighscoreEntry> deserializeScores(string serializedScores)
		{
			List<HighscoreEntry> deserializedScores = new List<HighscoreEntry>();

			string[] lines = GameString.SplitLines(serializedScores);

			int i = 0;
			// Reads two lines per entry; an odd trailing line is ignored, and a non-numeric score
			// line makes int.Parse throw.
			while (i + 1 < lines.Length)
			{
				string gamerTag = lines[i++];
				string scoreS = lines[i++];

				int score = int.Parse(scoreS);
				deserializedScores.Add(new HighscoreEntry(gamerTag, score));
			}

			deserializedScores.Sort(compareScoreEntry);
			return deserializedScores;
		}

		private List<HighscoreEntry> deserializeScores(KeyValueStore kvStore)
		{
			List<HighscoreEntry> deserializedScores = new List<HighscoreEntry>();

			var store = kvStore.GetStore();
			foreach (var keyEntryPair in store)
			{
				// Each stored value's Data holds text in the same two-line format, so entries from
				// all keys end up in one list.
				List<HighscoreEntry> serializedScores = deserializeScores(keyEntryPair.Value.Data);
				foreach (HighscoreEntry score in serializedScores)
					deserializedScores.Add(score);
			}

			deserializedScores.Sort(compareScoreEntry);
			return deserializedScores;
		}

		public string SerializeScores(bool onlyBestOne)
		{
			return SerializeScores(onlyBestOne, null);
		}

		public string SerializeScores(bool onlyBestOne, string gamerTag)
		{
			StringBuilder serializedScores = new StringBuilder();

			// At most one entry when onlyBestOne is set: 5 scores give 1 and an empty list gives
			// 0. Because the list is sorted, that entry is the best matching score.
			int scoresToSerialize = onlyBestOne ? Math.Min(scores.Count, 1) : scores.Count;

			Func<HighscoreEntry, bool> equalName = entry => gamerTag == null || entry.GamerTag == gamerTag;

			var scoresOfName = scores.Where(equalName).Take(scoresToSerialize);

			foreach (HighscoreEntry score in scoresOfName)
			{
				serializedScores.AppendLine(score.GamerTag);
				serializedScores.AppendLine(score.Score.ToString());
			}

			return serializedScores.ToString();
		}

		private int compareScoreEntry(HighscoreEntry a, HighscoreEntry b)
		{
			// Sorts in descending order: a=10, b=30 gives 20, so b comes first.
			return b.Score - a.Score;
		}

		public void SetScoresUpdatedCallback(Action callback)
		{
			onScoresUpdated = callback;
		}
	}
}
