/*
 * Keeps a fixed, ordered table of the books of the Bible, each holding two names and the verse
 * count of every chapter. The table is built once, when the type is first used, through a private
 * constructor, so Books holds every BibleBook there will ever be and no other code can make one.
 * The chapter count of a book is not stored but read from the length of its verse list. NextBook
 * steps through the table by position, so the order of the entries in Books is what defines the
 * order of the books.
 */
namespace NorbeRa.BibleSupport
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	#region BibleBook

	/// <summary>A book of the Bible, with the number of verses in each of its chapters (English versification).</summary>
	public sealed class BibleBook
	{
		#region Constructors

		/// <summary>
		/// Each number after the two names is the verse count of one chapter, in chapter order, so
		/// the position in the list gives the chapter. Ruth's 22, 23, 18, 22 makes four chapters,
		/// and its third chapter is Verses[2], with 18 verses. Being private, this constructor is
		/// reached only from the Books initializer, and each entry there passes at least one count,
		/// so every book has one chapter or more.
		/// </summary>
		private BibleBook(string name, string neutralName, params int[] verses)
		{
			// Both names are read from BibleBookName once, while the static Books list is being
			// built, and then stay fixed for the life of the program; anything BibleBookName
			// yields later is not seen by these properties.
			this.Name = name;
			this.NeutralName = neutralName;
			// ReadOnlyCollection wraps the array without copying it, but the params array is made
			// afresh for each call in the table and nothing else holds it, so the counts cannot
			// change after construction. Chapters is this collection's Count: 21 for John, 150 for
			// Psalms, whose Verses[118] is 176 for chapter 119. Callers must map chapter n to
			// index n - 1, and the indexer throws ArgumentOutOfRangeException for chapter 0 or for
			// any chapter above Chapters.
			this.Verses = new ReadOnlyCollection<int>(verses);
		}

		#endregion Constructors

		#region Properties

		/// <summary>The 66 books, in canonical order.</summary>
		public static readonly ReadOnlyCollection<BibleBook> Books = new ReadOnlyCollection<BibleBook>(new List<BibleBook>
		{
			new BibleBook(BibleBookName.Genesis, BibleBookName.NeutralGenesis, 31, 25, 24, 26, 32, 22, 24, 22, 29, 32, 32, 20, 18, 24, 21, 16, 27, 33, 38, 18, 34, 24, 20, 67, 34, 35, 46, 22, 35, 43, 55, 32, 20, 31, 29, 43, 36, 30, 23, 23, 57, 38, 34, 34, 28, 34, 31, 22, 33, 26),
			new BibleBook(BibleBookName.Exodus, BibleBookName.NeutralExodus, 22, 25, 22, 31, 23, 30, 25, 32, 35, 29, 10, 51, 22, 31, 27, 36, 16, 27, 25, 26, 36, 31, 33, 18, 40, 37, 21, 43, 46, 38, 18, 35, 23, 35, 35, 38, 29, 31, 43, 38),
			new BibleBook(BibleBookName.Leviticus, BibleBookName.NeutralLeviticus, 17, 16, 17, 35, 19, 30, 38, 36, 24, 20, 47, 8, 59, 57, 33, 34, 16, 30, 37, 27, 24, 33, 44, 23, 55, 46, 34),
			new BibleBook(BibleBookName.Numbers, BibleBookName.NeutralNumbers, 54, 34, 51, 49, 31, 27, 89, 26, 23, 36, 35, 16, 33, 45, 41, 50, 13, 32, 22, 29, 35, 41, 30, 25, 18, 65, 23, 31, 40, 16, 54, 42, 56, 29, 34, 13),
			new BibleBook(BibleBookName.Deuteronomy, BibleBookName.NeutralDeuteronomy, 46, 37, 29, 49, 33, 25, 26, 20, 29, 22, 32, 32, 18, 29, 23, 22, 20, 22, 21, 20, 23, 30, 25, 22, 19, 19, 26, 68, 29, 20, 30, 52, 29, 12),
			new BibleBook(BibleBookName.Joshua, BibleBookName.NeutralJoshua, 18, 24, 17, 24, 15, 27, 26, 35, 27, 43, 23, 24, 33, 15, 63, 10, 18, 28, 51, 9, 45, 34, 16, 33),
			new BibleBook(BibleBookName.Judges, BibleBookName.NeutralJudges, 36, 23, 31, 24, 31, 40, 25, 35, 57, 18, 40, 15, 25, 20, 20, 31, 13, 31, 30, 48, 25),
			new BibleBook(BibleBookName.Ruth, BibleBookName.NeutralRuth, 22, 23, 18, 22),
			new BibleBook(BibleBookName.FirstSamuel, BibleBookName.NeutralFirstSamuel, 28, 36, 21, 22, 12, 21, 17, 22, 27, 27, 15, 25, 23, 52, 35, 23, 58, 30, 24, 42, 15, 23, 29, 22, 44, 25, 12, 25, 11, 31, 13),
			new BibleBook(BibleBookName.SecondSamuel, BibleBookName.NeutralSecondSamuel, 27, 32, 39, 12, 25, 23, 29, 18, 13, 19, 27, 31, 39, 33, 37, 23, 29, 33, 43, 26, 22, 51, 39, 25),
			new BibleBook(BibleBookName.FirstKings, BibleBookName.NeutralFirstKings, 53, 46, 28, 34, 18, 38, 51, 66, 28, 29, 43, 33, 34, 31, 34, 34, 24, 46, 21, 43, 29, 53),
			new BibleBook(BibleBookName.SecondKings, BibleBookName.NeutralSecondKings, 18, 25, 27, 44, 27, 33, 20, 29, 37, 36, 21, 21, 25, 29, 38, 20, 41, 37, 37, 21, 26, 20, 37, 20, 30),
			new BibleBook(BibleBookName.FirstChronicles, BibleBookName.NeutralFirstChronicles, 54, 55, 24, 43, 26, 81, 40, 40, 44, 14, 47, 40, 14, 17, 29, 43, 27, 17, 19, 8, 30, 19, 32, 31, 31, 32, 34, 21, 30),
			new BibleBook(BibleBookName.SecondChronicles, BibleBookName.NeutralSecondChronicles, 17, 18, 17, 22, 14, 42, 22, 18, 31, 19, 23, 16, 22, 15, 19, 14, 19, 34, 11, 37, 20, 12, 21, 27, 28, 23, 9, 27, 36, 27, 21, 33, 25, 33, 27, 23),
			new BibleBook(BibleBookName.Ezra, BibleBookName.NeutralEzra, 11, 70, 13, 24, 17, 22, 28, 36, 15, 44),
			new BibleBook(BibleBookName.Nehemiah, BibleBookName.NeutralNehemiah, 11, 20, 32, 23, 19, 19, 73, 18, 38, 39, 36, 47, 31),
			new BibleBook(BibleBookName.Esther, BibleBookName.NeutralEsther, 22, 23, 15, 17, 14, 14, 10, 17, 32, 3),
			new BibleBook(BibleBookName.Job, BibleBookName.NeutralJob, 22, 13, 26, 21, 27, 30, 21, 22, 35, 22, 20, 25, 28, 22, 35, 22, 16, 21, 29, 29, 34, 30, 17, 25, 6, 14, 23, 28, 25, 31, 40, 22, 33, 37, 16, 33, 24, 41, 30, 24, 34, 17),
			new BibleBook(BibleBookName.Psalms, BibleBookName.NeutralPsalms, 6, 12, 8, 8, 12, 10, 17, 9, 20, 18, 7, 8, 6, 7, 5, 11, 15, 50, 14, 9, 13, 31, 6, 10, 22, 12, 14, 9, 11, 12, 24, 11, 22, 22, 28, 12, 40, 22, 13, 17, 13, 11, 5, 26, 17, 11, 9, 14, 20, 23, 19, 9, 6, 7, 23, 13, 11, 11, 17, 12, 8, 12, 11, 10, 13, 20, 7, 35, 36, 5, 24, 20, 28, 23, 10, 12, 20, 72, 13, 19, 16, 8, 18, 12, 13, 17, 7, 18, 52, 17, 16, 15, 5, 23, 11, 13, 12, 9, 9, 5, 8, 28, 22, 35, 45, 48, 43, 13, 31, 7, 10, 10, 9, 8, 18, 19, 2, 29, 176, 7, 8, 9, 4, 8, 5, 6, 5, 6, 8, 8, 3, 18, 3, 3, 21, 26, 9, 8, 24, 13, 10, 7, 12, 15, 21, 10, 20, 14, 9, 6),
			new BibleBook(BibleBookName.Proverbs, BibleBookName.NeutralProverbs, 33, 22, 35, 27, 23, 35, 27, 36, 18, 32, 31, 28, 25, 35, 33, 33, 28, 24, 29, 30, 31, 29, 35, 34, 28, 28, 27, 28, 27, 33, 31),
			new BibleBook(BibleBookName.Ecclesiastes, BibleBookName.NeutralEcclesiastes, 18, 26, 22, 16, 20, 12, 29, 17, 18, 20, 10, 14),
			new BibleBook(BibleBookName.SongOfSolomon, BibleBookName.NeutralSongOfSolomon, 17, 17, 11, 16, 16, 13, 13, 14),
			new BibleBook(BibleBookName.Isaiah, BibleBookName.NeutralIsaiah, 31, 22, 26, 6, 30, 13, 25, 22, 21, 34, 16, 6, 22, 32, 9, 14, 14, 7, 25, 6, 17, 25, 18, 23, 12, 21, 13, 29, 24, 33, 9, 20, 24, 17, 10, 22, 38, 22, 8, 31, 29, 25, 28, 28, 25, 13, 15, 22, 26, 11, 23, 15, 12, 17, 13, 12, 21, 14, 21, 22, 11, 12, 19, 12, 25, 24),
			new BibleBook(BibleBookName.Jeremiah, BibleBookName.NeutralJeremiah, 19, 37, 25, 31, 31, 30, 34, 22, 26, 25, 23, 17, 27, 22, 21, 21, 27, 23, 15, 18, 14, 30, 40, 10, 38, 24, 22, 17, 32, 24, 40, 44, 26, 22, 19, 32, 21, 28, 18, 16, 18, 22, 13, 30, 5, 28, 7, 47, 39, 46, 64, 34),
			new BibleBook(BibleBookName.Lamentations, BibleBookName.NeutralLamentations, 22, 22, 66, 22, 22),
			new BibleBook(BibleBookName.Ezekiel, BibleBookName.NeutralEzekiel, 28, 10, 27, 17, 17, 14, 27, 18, 11, 22, 25, 28, 23, 23, 8, 63, 24, 32, 14, 49, 32, 31, 49, 27, 17, 21, 36, 26, 21, 26, 18, 32, 33, 31, 15, 38, 28, 23, 29, 49, 26, 20, 27, 31, 25, 24, 23, 35),
			new BibleBook(BibleBookName.Daniel, BibleBookName.NeutralDaniel, 21, 49, 30, 37, 31, 28, 28, 27, 27, 21, 45, 13),
			new BibleBook(BibleBookName.Hosea, BibleBookName.NeutralHosea, 11, 23, 5, 19, 15, 11, 16, 14, 17, 15, 12, 14, 16, 9),
			new BibleBook(BibleBookName.Joel, BibleBookName.NeutralJoel, 20, 32, 21),
			new BibleBook(BibleBookName.Amos, BibleBookName.NeutralAmos, 15, 16, 15, 13, 27, 14, 17, 14, 15),
			new BibleBook(BibleBookName.Obadiah, BibleBookName.NeutralObadiah, 21),
			new BibleBook(BibleBookName.Jonah, BibleBookName.NeutralJonah, 17, 10, 10, 11),
			new BibleBook(BibleBookName.Micah, BibleBookName.NeutralMicah, 16, 13, 12, 13, 15, 16, 20),
			new BibleBook(BibleBookName.Nahum, BibleBookName.NeutralNahum, 15, 13, 19),
			new BibleBook(BibleBookName.Habakkuk, BibleBookName.NeutralHabakkuk, 17, 20, 19),
			new BibleBook(BibleBookName.Zephaniah, BibleBookName.NeutralZephaniah, 18, 15, 20),
			new BibleBook(BibleBookName.Haggai, BibleBookName.NeutralHaggai, 15, 23),
			new BibleBook(BibleBookName.Zechariah, BibleBookName.NeutralZechariah, 21, 13, 10, 14, 11, 15, 14, 23, 17, 12, 17, 14, 9, 21),
			new BibleBook(BibleBookName.Malachi, BibleBookName.NeutralMalachi, 14, 17, 18, 6),
			new BibleBook(BibleBookName.Matthew, BibleBookName.NeutralMatthew, 25, 23, 17, 25, 48, 34, 29, 34, 38, 42, 30, 50, 58, 36, 39, 28, 27, 35, 30, 34, 46, 46, 39, 51, 46, 75, 66, 20),
			new BibleBook(BibleBookName.Mark, BibleBookName.NeutralMark, 45, 28, 35, 41, 43, 56, 37, 38, 50, 52, 33, 44, 37, 72, 47, 20),
			new BibleBook(BibleBookName.Luke, BibleBookName.NeutralLuke, 80, 52, 38, 44, 39, 49, 50, 56, 62, 42, 54, 59, 35, 35, 32, 31, 37, 43, 48, 47, 38, 71, 56, 53),
			new BibleBook(BibleBookName.John, BibleBookName.NeutralJohn, 51, 25, 36, 54, 47, 71, 53, 59, 41, 42, 57, 50, 38, 31, 27, 33, 26, 40, 42, 31, 25),
			new BibleBook(BibleBookName.Acts, BibleBookName.NeutralActs, 26, 47, 26, 37, 42, 15, 60, 40, 43, 48, 30, 25, 52, 28, 41, 40, 34, 28, 41, 38, 40, 30, 35, 27, 27, 32, 44, 31),
			new BibleBook(BibleBookName.Romans, BibleBookName.NeutralRomans, 32, 29, 31, 25, 21, 23, 25, 39, 33, 21, 36, 21, 14, 23, 33, 27),
			new BibleBook(BibleBookName.FirstCorinthians, BibleBookName.NeutralFirstCorinthians, 31, 16, 23, 21, 13, 20, 40, 13, 27, 33, 34, 31, 13, 40, 58, 24),
			new BibleBook(BibleBookName.SecondCorinthians, BibleBookName.NeutralSecondCorinthians, 24, 17, 18, 18, 21, 18, 16, 24, 15, 18, 33, 21, 14),
			new BibleBook(BibleBookName.Galatians, BibleBookName.NeutralGalatians, 24, 21, 29, 31, 26, 18),
			new BibleBook(BibleBookName.Ephesians, BibleBookName.NeutralEphesians, 23, 22, 21, 32, 33, 24),
			new BibleBook(BibleBookName.Philippians, BibleBookName.NeutralPhilippians, 30, 30, 21, 23),
			new BibleBook(BibleBookName.Colossians, BibleBookName.NeutralColossians, 29, 23, 25, 18),
			new BibleBook(BibleBookName.FirstThessalonians, BibleBookName.NeutralFirstThessalonians, 10, 20, 13, 18, 28),
			new BibleBook(BibleBookName.SecondThessalonians, BibleBookName.NeutralSecondThessalonians, 12, 17, 18),
			new BibleBook(BibleBookName.FirstTimothy, BibleBookName.NeutralFirstTimothy, 20, 15, 16, 16, 25, 21),
			new BibleBook(BibleBookName.SecondTimothy, BibleBookName.NeutralSecondTimothy, 18, 26, 17, 22),
			new BibleBook(BibleBookName.Titus, BibleBookName.NeutralTitus, 16, 15, 15),
			new BibleBook(BibleBookName.Philemon, BibleBookName.NeutralPhilemon, 25),
			new BibleBook(BibleBookName.Hebrews, BibleBookName.NeutralHebrews, 14, 18, 19, 16, 14, 20, 28, 13, 28, 39, 40, 29, 25),
			new BibleBook(BibleBookName.James, BibleBookName.NeutralJames, 27, 26, 18, 17, 20),
			new BibleBook(BibleBookName.FirstPeter, BibleBookName.NeutralFirstPeter, 25, 25, 22, 19, 14),
			new BibleBook(BibleBookName.SecondPeter, BibleBookName.NeutralSecondPeter, 21, 22, 18),
			new BibleBook(BibleBookName.FirstJohn, BibleBookName.NeutralFirstJohn, 10, 29, 24, 21, 21),
			new BibleBook(BibleBookName.SecondJohn, BibleBookName.NeutralSecondJohn, 13),
			new BibleBook(BibleBookName.ThirdJohn, BibleBookName.NeutralThirdJohn, 15),
			new BibleBook(BibleBookName.Jude, BibleBookName.NeutralJude, 25),
			new BibleBook(BibleBookName.Revelation, BibleBookName.NeutralRevelation, 20, 29, 22, 11, 14, 17, 17, 13, 21, 11, 19, 18, 18, 20, 8, 21, 18, 24, 21, 15, 27, 21)
		});

		/// <summary>Gets the localised name of the book.</summary>
		public string Name { get; private set; }

		/// <summary>Gets the name of the book in a Bible file.</summary>
		public string NeutralName { get; private set; }

		/// <summary>Gets the number of chapters in the book.</summary>
		public int Chapters => this.Verses.Count;

		/// <summary>Gets the number of verses in each chapter (index chapter - 1).</summary>
		public ReadOnlyCollection<int> Verses { get; private set; }

		#endregion Properties

		#region Methods

		/// <summary>Gets the book after the given one, or null after the last.</summary>
		public static BibleBook NextBook(BibleBook book)
		{
			// IndexOf compares by reference here, since BibleBook does not override Equals, and
			// that works because Books holds the only instances. A book that is not in the list,
			// or null, gives -1, so the sum is 0 and Genesis is returned. For Malachi, at index
			// 38, the sum is 39 and Matthew follows, crossing from the last book of the Old
			// Testament to the first of the New.
			int index = Books.IndexOf(book) + 1;
			// Books.Count is 66, so Revelation at index 65 gives 66, which fails the test and
			// yields null. Every other book gets the entry just after it.
			return index < Books.Count ? Books[index] : null;
		}

		#endregion Methods
	}

	#endregion
}
