namespace NorbeRa.BibleSupport
{
	using System.Collections.Generic;

	#region ScriptureReference

	/// <summary>A passage of scripture, from a start verse to an end verse, and once looked up, its verses.</summary>
	public class ScriptureReference
	{
		#region Constructors

		public ScriptureReference(BibleBook startBook, int startChapter, int startVerse, BibleBook endBook, int endChapter, int endVerse)
		{
			this.StartBook = startBook;
			this.StartChapter = startChapter;
			this.StartVerse = startVerse;
			this.EndBook = endBook;
			this.EndChapter = endChapter;
			this.EndVerse = endVerse;
		}

		#endregion Constructors

		#region Properties

		public BibleBook StartBook { get; private set; }

		public int StartChapter { get; private set; }

		public int StartVerse { get; private set; }

		public BibleBook EndBook { get; private set; }

		public int EndChapter { get; private set; }

		public int EndVerse { get; private set; }

		/// <summary>Gets the Bible that the verses were read from.</summary>
		public IBible Bible { get; private set; }

		/// <summary>Gets the verses of the passage.</summary>
		public IList<ScriptureVerse> Verses { get; private set; }

		#endregion Properties

		#region Methods

		public void SetVerses(IBible bible, List<ScriptureVerse> verses)
		{
			this.Bible = bible;
			this.Verses = verses.AsReadOnly();
		}

		#endregion Methods
	}

	#endregion
}
