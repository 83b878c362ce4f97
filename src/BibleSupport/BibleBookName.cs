/*
 * Exposes book names as public static read-only strings, each taken from a like-named member of
 * NorbeRa.Properties.Resources when the class is initialized and then held for the life of the
 * process. Every book has a plain field and a field prefixed Neutral, which reads a separate
 * resource member whose key starts with NeutralBibleBookName, so the two strings for one book can
 * hold different text. The fields are grouped by testament, and within each testament the plain
 * set is declared before its Neutral set, in the same book order.
 */
namespace NorbeRa.BibleSupport
{
	using NorbeRa.Properties;

	#region BibleBookName

	/// <summary>BibleBookName</summary>
	public static class BibleBookName
	{
		#region Public Static Fields

		// The Old Testament
		// -----------------
		public static readonly string Genesis = Resources.BibleBookNameGenesis;

		/// <summary>
		/// Like every field here, this value is read from Resources once; if the resource later
		/// returns something else, this field still holds the string it first read.
		/// </summary>
		public static readonly string Exodus = Resources.BibleBookNameExodus;

		/// <summary>
		/// The class has no static constructor, so the runtime may run these initializers at any
		/// point before the first field is read; don't rely on them to run at a particular moment.
		/// </summary>
		public static readonly string Leviticus = Resources.BibleBookNameLeviticus;

		public static readonly string Deuteronomy = Resources.BibleBookNameDeuteronomy;

		/// <summary>
		/// Initializers run in declaration order, but none reads another field, so moving a
		/// declaration changes no value.
		/// </summary>
		public static readonly string Numbers = Resources.BibleBookNameNumbers;

		public static readonly string Joshua = Resources.BibleBookNameJoshua;

		public static readonly string Judges = Resources.BibleBookNameJudges;

		public static readonly string Ruth = Resources.BibleBookNameRuth;

		/// <summary>
		/// Field names spell out the ordinal while the resource keys use a leading digit, so
		/// FirstSamuel reads BibleBookName1Samuel; keep that mapping when adding or renaming
		/// entries, since the compiler rejects a key with no matching Resources member.
		/// </summary>
		public static readonly string FirstSamuel = Resources.BibleBookName1Samuel;

		public static readonly string SecondSamuel = Resources.BibleBookName2Samuel;

		public static readonly string FirstKings = Resources.BibleBookName1Kings;

		public static readonly string SecondKings = Resources.BibleBookName2Kings;

		public static readonly string FirstChronicles = Resources.BibleBookName1Chronicles;

		public static readonly string SecondChronicles = Resources.BibleBookName2Chronicles;

		public static readonly string Ezra = Resources.BibleBookNameEzra;

		public static readonly string Nehemiah = Resources.BibleBookNameNehemiah;

		public static readonly string Esther = Resources.BibleBookNameEsther;

		public static readonly string Job = Resources.BibleBookNameJob;

		public static readonly string Psalms = Resources.BibleBookNamePsalms;

		public static readonly string Proverbs = Resources.BibleBookNameProverbs;

		public static readonly string Ecclesiastes = Resources.BibleBookNameEcclesiastes;

		/// <summary>
		/// The field name SongOfSolomon differs from the key it reads, BibleBookNameSongOfSongs;
		/// search by the resource key, not the field name, when tracing where this text comes from.
		/// </summary>
		public static readonly string SongOfSolomon = Resources.BibleBookNameSongOfSongs;

		public static readonly string Isaiah = Resources.BibleBookNameIsaiah;

		public static readonly string Jeremiah = Resources.BibleBookNameJeremiah;

		public static readonly string Lamentations = Resources.BibleBookNameLamentations;

		public static readonly string Ezekiel = Resources.BibleBookNameEzekiel;

		public static readonly string Daniel = Resources.BibleBookNameDaniel;

		public static readonly string Hosea = Resources.BibleBookNameHosea;

		public static readonly string Joel = Resources.BibleBookNameJoel;

		public static readonly string Amos = Resources.BibleBookNameAmos;

		public static readonly string Obadiah = Resources.BibleBookNameObadiah;

		public static readonly string Jonah = Resources.BibleBookNameJonah;

		public static readonly string Micah = Resources.BibleBookNameMicah;

		public static readonly string Nahum = Resources.BibleBookNameNahum;

		public static readonly string Habakkuk = Resources.BibleBookNameHabakkuk;

		public static readonly string Zephaniah = Resources.BibleBookNameZephaniah;

		public static readonly string Haggai = Resources.BibleBookNameHaggai;

		public static readonly string Zechariah = Resources.BibleBookNameZechariah;

		public static readonly string Malachi = Resources.BibleBookNameMalachi;

		/// <summary>
		/// The Old Testament Neutral set starts here: each field mirrors a plain field above for
		/// the same book but reads a key prefixed NeutralBibleBookName.
		/// </summary>
		public static readonly string NeutralGenesis = Resources.NeutralBibleBookNameGenesis;

		public static readonly string NeutralExodus = Resources.NeutralBibleBookNameExodus;

		public static readonly string NeutralLeviticus = Resources.NeutralBibleBookNameLeviticus;

		public static readonly string NeutralDeuteronomy = Resources.NeutralBibleBookNameDeuteronomy;

		public static readonly string NeutralNumbers = Resources.NeutralBibleBookNameNumbers;

		public static readonly string NeutralJoshua = Resources.NeutralBibleBookNameJoshua;

		public static readonly string NeutralJudges = Resources.NeutralBibleBookNameJudges;

		public static readonly string NeutralRuth = Resources.NeutralBibleBookNameRuth;

		/// <summary>
		/// Neutral ordinal books use the same digit-key pattern as the plain set, so
		/// NeutralFirstSamuel reads NeutralBibleBookName1Samuel.
		/// </summary>
		public static readonly string NeutralFirstSamuel = Resources.NeutralBibleBookName1Samuel;

		public static readonly string NeutralSecondSamuel = Resources.NeutralBibleBookName2Samuel;

		public static readonly string NeutralFirstKings = Resources.NeutralBibleBookName1Kings;

		public static readonly string NeutralSecondKings = Resources.NeutralBibleBookName2Kings;

		public static readonly string NeutralFirstChronicles = Resources.NeutralBibleBookName1Chronicles;

		public static readonly string NeutralSecondChronicles = Resources.NeutralBibleBookName2Chronicles;

		public static readonly string NeutralEzra = Resources.NeutralBibleBookNameEzra;

		public static readonly string NeutralNehemiah = Resources.NeutralBibleBookNameNehemiah;

		public static readonly string NeutralEsther = Resources.NeutralBibleBookNameEsther;

		public static readonly string NeutralJob = Resources.NeutralBibleBookNameJob;

		public static readonly string NeutralPsalms = Resources.NeutralBibleBookNamePsalms;

		public static readonly string NeutralProverbs = Resources.NeutralBibleBookNameProverbs;

		public static readonly string NeutralEcclesiastes = Resources.NeutralBibleBookNameEcclesiastes;

		/// <summary>
		/// This field has the same name mismatch as its plain twin: NeutralSongOfSolomon reads
		/// NeutralBibleBookNameSongOfSongs.
		/// </summary>
		public static readonly string NeutralSongOfSolomon = Resources.NeutralBibleBookNameSongOfSongs;

		public static readonly string NeutralIsaiah = Resources.NeutralBibleBookNameIsaiah;

		public static readonly string NeutralJeremiah = Resources.NeutralBibleBookNameJeremiah;

		public static readonly string NeutralLamentations = Resources.NeutralBibleBookNameLamentations;

		public static readonly string NeutralEzekiel = Resources.NeutralBibleBookNameEzekiel;

		public static readonly string NeutralDaniel = Resources.NeutralBibleBookNameDaniel;

		public static readonly string NeutralHosea = Resources.NeutralBibleBookNameHosea;

		public static readonly string NeutralJoel = Resources.NeutralBibleBookNameJoel;

		public static readonly string NeutralAmos = Resources.NeutralBibleBookNameAmos;

		public static readonly string NeutralObadiah = Resources.NeutralBibleBookNameObadiah;

		public static readonly string NeutralJonah = Resources.NeutralBibleBookNameJonah;

		public static readonly string NeutralMicah = Resources.NeutralBibleBookNameMicah;

		public static readonly string NeutralNahum = Resources.NeutralBibleBookNameNahum;

		public static readonly string NeutralHabakkuk = Resources.NeutralBibleBookNameHabakkuk;

		public static readonly string NeutralZephaniah = Resources.NeutralBibleBookNameZephaniah;

		public static readonly string NeutralHaggai = Resources.NeutralBibleBookNameHaggai;

		public static readonly string NeutralZechariah = Resources.NeutralBibleBookNameZechariah;

		/// <summary>
		/// When adding a book, add both the plain field and its Neutral counterpart in the matching
		/// testament block so the two sets stay paired one to one.
		/// </summary>
		public static readonly string NeutralMalachi = Resources.NeutralBibleBookNameMalachi;

		// The New Testament
		// -----------------
		public static readonly string Matthew = Resources.BibleBookNameMatthew;

		/// <summary>
		/// The New Testament block repeats the Old Testament layout: plain fields read
		/// BibleBookName keys, then the Neutral fields read NeutralBibleBookName keys.
		/// </summary>
		public static readonly string Mark = Resources.BibleBookNameMark;

		public static readonly string Luke = Resources.BibleBookNameLuke;

		public static readonly string John = Resources.BibleBookNameJohn;

		public static readonly string Acts = Resources.BibleBookNameActs;

		public static readonly string Romans = Resources.BibleBookNameRomans;

		/// <summary>
		/// Corinthians, Thessalonians, Timothy, Peter and John follow the ordinal-to-digit mapping,
		/// so SecondCorinthians reads BibleBookName2Corinthians.
		/// </summary>
		public static readonly string FirstCorinthians = Resources.BibleBookName1Corinthians;

		public static readonly string SecondCorinthians = Resources.BibleBookName2Corinthians;

		public static readonly string Galatians = Resources.BibleBookNameGalatians;

		public static readonly string Ephesians = Resources.BibleBookNameEphesians;

		public static readonly string Philippians = Resources.BibleBookNamePhilippians;

		public static readonly string Colossians = Resources.BibleBookNameColossians;

		public static readonly string FirstThessalonians = Resources.BibleBookName1Thessalonians;

		public static readonly string SecondThessalonians = Resources.BibleBookName2Thessalonians;

		public static readonly string FirstTimothy = Resources.BibleBookName1Timothy;

		public static readonly string SecondTimothy = Resources.BibleBookName2Timothy;

		public static readonly string Titus = Resources.BibleBookNameTitus;

		public static readonly string Philemon = Resources.BibleBookNamePhilemon;

		public static readonly string Hebrews = Resources.BibleBookNameHebrews;

		public static readonly string James = Resources.BibleBookNameJames;

		public static readonly string FirstPeter = Resources.BibleBookName1Peter;

		public static readonly string SecondPeter = Resources.BibleBookName2Peter;

		public static readonly string FirstJohn = Resources.BibleBookName1John;

		public static readonly string SecondJohn = Resources.BibleBookName2John;

		/// <summary>
		/// ThirdJohn is the only plain field with a Third ordinal; it reads BibleBookName3John.
		/// </summary>
		public static readonly string ThirdJohn = Resources.BibleBookName3John;

		public static readonly string Jude = Resources.BibleBookNameJude;

		public static readonly string Revelation = Resources.BibleBookNameRevelation;

		/// <summary>
		/// The New Testament Neutral set follows, in the same book order as the plain fields above.
		/// </summary>
		public static readonly string NeutralMatthew = Resources.NeutralBibleBookNameMatthew;

		public static readonly string NeutralMark = Resources.NeutralBibleBookNameMark;

		public static readonly string NeutralLuke = Resources.NeutralBibleBookNameLuke;

		public static readonly string NeutralJohn = Resources.NeutralBibleBookNameJohn;

		public static readonly string NeutralActs = Resources.NeutralBibleBookNameActs;

		public static readonly string NeutralRomans = Resources.NeutralBibleBookNameRomans;

		public static readonly string NeutralFirstCorinthians = Resources.NeutralBibleBookName1Corinthians;

		public static readonly string NeutralSecondCorinthians = Resources.NeutralBibleBookName2Corinthians;

		public static readonly string NeutralGalatians = Resources.NeutralBibleBookNameGalatians;

		public static readonly string NeutralEphesians = Resources.NeutralBibleBookNameEphesians;

		public static readonly string NeutralPhilippians = Resources.NeutralBibleBookNamePhilippians;

		public static readonly string NeutralColossians = Resources.NeutralBibleBookNameColossians;

		public static readonly string NeutralFirstThessalonians = Resources.NeutralBibleBookName1Thessalonians;

		public static readonly string NeutralSecondThessalonians = Resources.NeutralBibleBookName2Thessalonians;

		public static readonly string NeutralFirstTimothy = Resources.NeutralBibleBookName1Timothy;

		public static readonly string NeutralSecondTimothy = Resources.NeutralBibleBookName2Timothy;

		public static readonly string NeutralTitus = Resources.NeutralBibleBookNameTitus;

		public static readonly string NeutralPhilemon = Resources.NeutralBibleBookNamePhilemon;

		public static readonly string NeutralHebrews = Resources.NeutralBibleBookNameHebrews;

		public static readonly string NeutralJames = Resources.NeutralBibleBookNameJames;

		public static readonly string NeutralFirstPeter = Resources.NeutralBibleBookName1Peter;

		public static readonly string NeutralSecondPeter = Resources.NeutralBibleBookName2Peter;

		public static readonly string NeutralFirstJohn = Resources.NeutralBibleBookName1John;

		public static readonly string NeutralSecondJohn = Resources.NeutralBibleBookName2John;

		public static readonly string NeutralThirdJohn = Resources.NeutralBibleBookName3John;

		public static readonly string NeutralJude = Resources.NeutralBibleBookNameJude;

		/// <summary>
		/// If any Resources member read here throws during initialization, the runtime wraps the
		/// error in a TypeInitializationException and every later access to any field of this class
		/// fails with it.
		/// </summary>
		public static readonly string NeutralRevelation = Resources.NeutralBibleBookNameRevelation;

		#endregion
	}

	#endregion
}
