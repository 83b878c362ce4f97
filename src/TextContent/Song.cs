using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using NorbeRa.Backgrounds;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Mkjs.RTF;
using System.Windows.Controls;
using Control = System.Windows.Forms.Control;
using NorbeRa.Rendering;
using NorbeRa.BibleSupport;

namespace NorbeRa.TextContent
{
	/// <summary>
	/// Extension of the ISong interface that defines the items held in the database.
	/// </summary>
	[Serializable]
	public class Song : ISong, ITextContent, IContentItem, IRenderable, ICloneable, IEquatable<IContentItem>, IMultiItemContent, IPlayable, IDisposable
	{
		/// <summary>
		/// Creates a new, empty Song object.
		/// </summary>
		public Song() :
			this(string.Empty, string.Empty, string.Empty, string.Empty, Guid.NewGuid())
		{
		}
		/// <summary>
		/// Each new song gets a fresh id; Clone uses this constructor and then copies the original
		/// id over it.
		/// </summary>
		public Song(string title, string authors, string copyright, string lyrics) :
			this(title, authors, copyright, lyrics, Guid.NewGuid())
		{
		}

		/// <summary>
		/// Creates a new Song object with the specified title, authors, copyright information and lyrics.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="authors"></param>
		/// <param name="copyright"></param>
		/// <param name="lyrics"></param>
		/// <param name="uniqueId"></param>
		private Song(string title, string authors, string copyright, string lyrics, Guid uniqueId)
		{
			// These assignments go through the property setters, so each value is passed through
			// CleanupString and may not equal the argument.
			Title = title;
			Authors = authors;
			Copyright = copyright;
			Lyrics = lyrics;
			// A null parts list means the lyrics have not been split yet; Items splits them on
			// first access.
			this.m_lyricParts = null;
			this.UniqueId = uniqueId;
			this.CustomProperties = new List<SongProperty>();
			this.TaggedItems = new Dictionary<string, string>();
			this.TaggedItemIndices = new Dictionary<string, int>();
			this.Options = null;
			this.BackgroundOptions = null;
		}

		/// <summary>
		/// Loads a song from disk.
		/// </summary>
		/// <param name="path">Path to the song file.</param>
		/// <returns>Newly loaded song.</returns>
		public static Song Load(string path)
		{
			// Any failure, such as a missing file or bad XML, is logged and turned into a null
			// result, so callers must check for null.
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Song));
				using (FileStream fs = new FileStream(path, FileMode.Open))
				{
					Song song = (Song)xs.Deserialize(fs);
					return song;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the title of the document.
		/// </summary>
		public string Title
		{
			get { return m_title; }
			set
			{
				m_title = StringHelpers.CleanupString(value);
			}
		}

		/// <summary>
		/// Gets or sets the author(s) of the document.
		/// </summary>
		public string Authors
		{
			get { return m_authors; }
			set
			{
				m_authors = StringHelpers.CleanupString(value);
			}
		}


		/// <summary>
		/// Gets or sets the copyright information for this document.
		/// </summary>
		public string Copyright
		{
			get { return m_copyright; }
			set
			{
				m_copyright = StringHelpers.CleanupString(value);
			}
		}

		/// <summary>
		/// Gets or sets the lyrics for this song.
		/// </summary>
		public string Lyrics
		{
			get { return m_lyrics; }
			set
			{
				m_lyrics = StringHelpers.CleanupString(value);
			}
		}

	    /// <summary>
	    /// Drawn by DrawSongKey when key display is enabled, and returned by GetNamedValue for
	    /// "Key".
	    /// </summary>
	    public string Key { get; set; }

	    /// <summary>
	    /// Gets or sets the name of the sound track file for the song.
	    /// </summary>
	    public string StoreSoundTrackFileName { get; set; }

	    public List<SongProperty> CustomProperties { get; set; }

		/// <summary>
		/// Gets or sets the unique ID for this song.
		/// </summary>
		public Guid UniqueId { get; set; }
		
        /// <summary>
        /// Saves the song to the specified folder.
        /// </summary>
        /// <param name="path"></param>
        public string SaveToFolder(string path)
		{
			try
			{
				// The file name comes from a new Guid, not from UniqueId, so each save writes a
				// separate file. With FileMode.CreateNew, an existing file makes the save fail,
				// which is logged and returns null.
				Guid uniqueFileNameGuid = Guid.NewGuid();

				XmlSerializer xs = new XmlSerializer(typeof(Song));
				string fileName = Path.Combine(path, Path.ChangeExtension(uniqueFileNameGuid.ToString(), Constants.SerialisedSongExtn));
				using (FileStream fs = new FileStream(fileName, FileMode.CreateNew))
				{
					xs.Serialize(fs, this);
				}

                return fileName;
			}
			catch (Exception ex)
			{
				Logger.Log(ex.Message);
                return null;
			}
		}

        /// <summary>
        /// Updates the current song with a new set of details.
        /// </summary>
        /// <param name="source"></param>
        public void Update(ISong source)
        {
            // Each value goes through its setter. Options and background options are reset first,
            // so a null on the source leaves null here, and they are cloned so later edits to the
            // source don't reach this song.
            this.Title = source.Title;
            this.Authors = source.Authors;
            this.Copyright = source.Copyright;
            this.Lyrics = source.Lyrics;
            this.Key = source.Key;
            this.Options = null;
            this.BackgroundOptions = null;
            if (source.Options != null)
            {
                this.Options = source.Options.Clone();
            }
            if (source.BackgroundOptions != null)
            {
                this.BackgroundOptions = source.BackgroundOptions.Clone();
            }

	        this.CustomProperties.Clear();
	        // AddRange adds the source's SongProperty objects themselves, so both songs share
	        // them; Clone, by contrast, copies each property.
	        this.CustomProperties.AddRange(source.CustomProperties);
	        this.StoreSoundTrackFileName = source.StoreSoundTrackFileName;

            // The parts must be rebuilt here, because setting Lyrics does not clear the cached
            // parts.
            this.FindLyricsParts();
        }

		#region ISong Members

		/// <summary>
		/// Checks to see if the specified search text matches 
		/// any field in the current song.
		/// </summary>
		/// <param name="searchText"></param>
		/// <returns></returns>
		public bool Matches(string searchText, SongSearchMode searchMode, string searchProp)
		{
			bool match = false;

			// The search modes are flags, checked in the order title, authors, properties, lyrics,
			// and checking stops at the first field that matches.
			if ((searchMode & SongSearchMode.Title) == SongSearchMode.Title)
			{
				match = PerformMatch(searchText, this.Title);
			}

			if (!match && (searchMode & SongSearchMode.Authors) == SongSearchMode.Authors)
			{
				match = PerformMatch(searchText, this.Authors);
			}

			if (!match && (searchMode & SongSearchMode.Properties) == SongSearchMode.Properties)
			{
			    // The property name is lower-cased once and compared with each lower-cased
			    // property name; a null name means every property is searched.
			    if (!string.IsNullOrEmpty(searchProp))
			    {
			        searchProp = searchProp.ToLower();
			    }
			    foreach (SongProperty prop in this.CustomProperties)
				{
                    if ((searchProp == null || (searchProp != null && searchProp == prop.Name.ToLower())))
                    {   
                        // Empty search text matches any selected property outright. The loop keeps
                        // running, but since PerformMatch only runs while there is no match, a
                        // true result stays true.
                        if (string.IsNullOrEmpty(searchText))
                        {
                            match = true;
                        }

                        if (!match)
                        {
                            if (searchProp == null || (searchProp != null && searchProp == prop.Name.ToLower()))
                            {
                                if (prop.Value != null)
                                {
                                    match = PerformMatch(searchText, prop.Value);
                                }
                            }
                        }
                    }
                }
			}

			if (!match && (searchMode & SongSearchMode.Lyrics) == SongSearchMode.Lyrics)
			{
				// Reading Items may split the lyrics first, which can throw CorruptedSongException
				// for unreadable RTF.
				foreach (string part in this.Items)
				{
					match = PerformMatch(searchText, part);
					if (match)
					{
						break;
					}
				}
			}
            

			return match;
		}

		/// <summary>
		/// Retrieves the named value from the object.
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public string GetNamedValue(string property)
		{
			// The built-in names match only with this exact casing; any other name is looked up in
			// the custom properties without regard to case, and the first one found wins.
			switch(property)
			{
				case "Title":
					return this.Title;
				case "Authors":
					return this.Authors;
				case "Copyright":
					return this.Copyright;
				case "Key":
					return Key;
			}

			SongProperty val = CustomProperties.Find(delegate(SongProperty sProp) { return sProp.Name.ToLower() == property.ToLower(); });
			if (val != null) return val.Value;

			// Null when no built-in or custom property has that name.
			return null;
		}

		/// <summary>
		/// Gets the items that are available to be displayed 
		/// for this item type.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<string> Items
		{
			get
			{
                if (m_lyricParts == null)
                {
                    this.FindLyricsParts();
                }

                return m_lyricParts;
			}
		}

		/// <summary>
		/// Gets or sets the options used to display the song.
		/// </summary>
		public TextOptions Options { get; set; }

		/// <summary>
		/// Gets or sets the background options for this song.
		/// </summary>
		public BackgroundOptions BackgroundOptions { get; set; }

		/// <summary>
		/// Gets the item count reported for this content.
		/// </summary>
		[XmlIgnore]
		public int ItemCount
		{
			// Always reports zero, whatever the number of lyric parts.
			get { return 0; }
		}

		/// <summary>
		/// Gets the contained lyrics to the canvas.
		/// </summary>
		/// <param name="graphics"></param>
		public void DrawToImage(Graphics graphics, IDictionary<string, object> state)
		{
			DrawToImage(graphics, null, state);
		}

		/// <summary>
		/// Gets the contained lyrics to the canvas.
		/// </summary>
		/// <param name="graphics"></param>
		public void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
		{
			// The lyrics are split again on every draw, so the output always follows the current
			// Lyrics text.
			this.FindLyricsParts();

			if (m_lyricParts == null || 
				m_lyricParts.Count == 0 ||
				this.SelectedItem == -1)
			{
				return;
			}

			// Text options come from the explicit options, then the song's own, then the system
			// defaults. They are always cloned, because the credit and key drawing below overwrite
			// font size, style, alignment and colour on this same object.
			TextOptions textOptions = null;
			SongsOptions songsOptions = NorbeRaSystem.Options.SongsOptions2;
			if (options != null)
			{
				textOptions = options.SongsOptions.TextOptions.Clone();
				songsOptions = options.SongsOptions2.Clone();
			}
			else if (this.Options != null)
			{
				textOptions = this.Options.Clone();
			}
			else
			{
				textOptions = NorbeRaSystem.Options.SongsOptions.TextOptions.Clone();
			}

			// DrawAuthorsAndCopyright reads options, so a clone of the system options stands in
			// when none was given.
			if (options == null) options = NorbeRaSystem.Options.Clone();

			RectangleF bounds = CalculateBounds(graphics);
			TextToBitmap2 renderer = new TextToBitmap2(graphics, textOptions, bounds, false);
			// A selected index past the last part draws nothing, not even credits or key.
			if (m_lyricParts.Count <= this.SelectedItem)
				return;
			renderer.RenderText(m_lyricParts[this.SelectedItem]);

			// The order matters: credits set a height of 25 and centred vertical alignment, then
			// the key drawing sets its own height, colour and right alignment but keeps that
			// vertical centring.
			this.DrawAuthorsAndCopyright(graphics, options, textOptions);

			this.DrawSongKey(graphics, textOptions, songsOptions);
		}

		/// <summary>
		/// Serialises the current song into a schedule item.
		/// </summary>
		/// <param name="content"></param>
		public void SerialiseToSchedule(XmlDocument document, XmlElement content)
		{
			// Written as "id|title", for example "…|Amazing Grace", and read back by
			// DeserialiseFromSchedule.
			content.InnerText = string.Format("{0}|{1}", this.UniqueId.ToString(), this.Title);
		}

		/// <summary>
		/// Deserialises a schedule item.
		/// </summary>
		/// <param name="content"></param>
		/// <returns></returns>
		public static IContentItem DeserialiseFromSchedule(XmlElement content)
		{
			// Split always gives at least one element. A first part that is not a valid Guid
			// throws a FormatException here, outside the try block, and a title that itself
			// contains '|' is cut at its first '|'.
			string[] parts = content.InnerText.Split(new char[] { '|' });
			Guid guid = Guid.Empty;
			string title = null;
			if (parts.Length >= 1)
			{
				guid = new Guid(parts[0]);
			}
			if (parts.Length >= 2)
			{
				title = parts[1];
			}

			try
			{
				// The id is looked up first; only when it is not found is the first song with a
				// matching title used. When neither search finds a song, null is returned.
				Song song = NorbeRaSystem.SongDatabase.FindSongByID(guid);
				if (song == null)
				{
					IList<Song> songs = NorbeRaSystem.SongDatabase.FindSongsByText(title, SongSearchMode.Title);
					if (songs.Count > 0)
					{
						song = songs[0];
					}
				}
				return song;
			}
			catch (Exception ex)
			{
				// Any database failure is wrapped, with the original exception kept as the inner
				// exception.
				throw new InvalidOperationException("The song reference could not be deserialized", ex);
			}
		}
		#endregion

		#region IMultiItemContent Members

		/// <summary>
		/// Gets a value indicating if this content contains multiple items.
		/// </summary>
		[XmlIgnore]
		public bool MultiItemContent
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Gets the current selected item in the multi-item.
		/// </summary>
		[XmlIgnore]
		public int SelectedItem { get; set; }

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			// Playback is stopped only if the sound-track file exists at the moment of disposal.
			if(this.IsPlayable)
			{
				this.Stop();
			}

			GC.SuppressFinalize(this);
		}

		#endregion

		#region IPlayable Members

		/// <summary>
		/// Set to Playing by PlayAudio, toggled by PauseResume, and set to Stopped by Stop.
		/// </summary>
		[XmlIgnore]
		public PlayableState State { get; private set; }

		public bool IsPlayable
		{
			get
			{
				// The file's existence is checked on every read, so the result can change between
				// calls.
				return !string.IsNullOrEmpty(this.StoreSoundTrackFileName) && File.Exists(this.StoreSoundTrackFileName);
			}
		}

		public bool Play(Control host)
		{
			return Play(new List<Control>() { host });
		}

		/// <summary>
		/// The host controls are not used; only the audio is played.
		/// </summary>
		public bool Play(IList<Control> hosts)
		{
			return PlayAudio();
		}

		public void AddControl(Control control)
		{
		}

		public void RemoveControl(Control control)
		{
		}

		public bool PauseResume()
		{
			// Returns false, doing nothing, unless audio is playing or paused; otherwise it flips
			// both the player and State.
			if (this.State != PlayableState.Playing && this.State != PlayableState.Paused)
				return false;

			if (this.State == PlayableState.Playing)
				m_mediaPlayer.Pause();
			else
				m_mediaPlayer.Play();

			this.State = State == PlayableState.Playing ? PlayableState.Paused : PlayableState.Playing;

			return true;
		}

		public bool Stop()
		{
			// Releases the player. With no player, it still sets State to Stopped and returns
			// true.
			if (m_mediaPlayer != null)
			{
				m_mediaPlayer.Stop();
				m_mediaPlayer = null;
			}
			this.State = PlayableState.Stopped;

			return true;
		}

		[XmlIgnore]
		public bool CanPause
		{
			get { return true; }
		}

		[XmlIgnore]
		public bool CanSeek
		{
			get { return true; }
		}

		[XmlIgnore]
		public TimeSpan Duration
		{
			get
			{
				// Zero when there is no player or the media has not yet reported its length.
				if (m_mediaPlayer?.NaturalDuration.HasTimeSpan ?? false)
				{
					return m_mediaPlayer.NaturalDuration.TimeSpan;
				}

				return TimeSpan.Zero;
			}
		}

		[XmlIgnore]
		public TimeSpan Position
		{
			get
			{
				return m_mediaPlayer?.Position ?? TimeSpan.Zero;
			}
			set
			{
				if (m_mediaPlayer != null)
					m_mediaPlayer.Position = value;
			}
		}

		public bool ToggleMute(bool mute)
		{
			if (m_mediaPlayer != null)
				m_mediaPlayer.IsMuted = mute;
			// Sets the mute state when a player exists, but always returns false.
			return false;
		}

		[XmlIgnore]
		public int Volume
		{
			get
			{
				// MediaElement volume runs from 0 to 1 and is shown here on a scale of 0 to 100,
				// so 0.5 reads as 50, and setting 75 stores 0.75.
				return (int)Math.Round((m_mediaPlayer?.Volume ?? 0) * 100);
			}
			set
			{
				if (m_mediaPlayer != null)
					m_mediaPlayer.Volume = value / 100.0;
			}
		}

		[XmlIgnore]
		public bool SingleInstance
		{
			get { return false; }
		}

		[XmlIgnore]
		public bool Repeat { get; set; }

		#endregion
		#region Event Handling
		/// <summary>
		/// Raised only when the track ends with Repeat off; a direct call to Stop does not raise
		/// it.
		/// </summary>
		public event EventHandler Stopped;
		#endregion


		/// <summary>
		/// Gets the index of the specified tagged item.
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public int GetTaggedItemIndex(string tag)
		{
			// Adds any missing angle brackets, so "chorus" becomes "<chorus>". The lookup is
			// case-sensitive while stored tags are lower-case, so "Chorus" gives -1; indices exist
			// only after the lyrics have been split.
			if (!tag.StartsWith("<")) tag = "<" + tag;
			if (!tag.EndsWith(">")) tag = tag + ">";

			if (this.TaggedItemIndices.ContainsKey(tag))
				return this.TaggedItemIndices[tag];

			return -1;
		}

		private IList<string> m_lyricParts;
		private string m_title;
		private string m_authors;
		private string m_lyrics;
		private string m_copyright;
		/// <summary>
		/// Non-null only from PlayAudio until Stop.
		/// </summary>
		private MediaElement m_mediaPlayer;

		#region ICloneable Members
		public Song Clone()
		{
			// The clone keeps the original id, so Equals treats the two as equal. Custom
			// properties are copied into new objects, while selection, Repeat and playback state
			// are not copied.
			Song clone = new Song(this.Title, this.Authors, this.Copyright, this.Lyrics);
			clone.UniqueId = this.UniqueId;
			clone.Key = this.Key;
			if (this.Options != null)
				clone.Options = Options.Clone();
			if (this.BackgroundOptions != null)
				clone.BackgroundOptions = BackgroundOptions.Clone();

			clone.CustomProperties = new List<SongProperty>();
			foreach (SongProperty prop in this.CustomProperties)
			{
				clone.CustomProperties.Add(new SongProperty() { Name = prop.Name, Value = prop.Value });
			}
			clone.StoreSoundTrackFileName = this.StoreSoundTrackFileName;
			return clone;
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}
		#endregion
		#region Misc Methods
		public override string ToString()
		{
			return this.Title;
		}
		#endregion

		#region IEquatable<IContentItem> Members
		public bool Equals(IContentItem other)
		{
			if (!(other is Song))
				return false;

			Song song = other as Song;
			// Name is the title, so the comparison covers all five text fields and the id but no
			// options.
			return song.Authors == this.Authors &&
				song.Copyright == this.Copyright &&
				song.Lyrics == this.Lyrics &&
				song.Name == this.Name &&
				song.UniqueId == this.UniqueId;
		}

		/// <summary>
		/// Performs a full comparison of the content, comparing not only 
		/// the core items of the content, but also the associated options.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool FullCompare(ITextContent other)
		{
			try
			{
				// Background options, and then text options, must both be null or both be non-null
				// and equal. Any exception during the comparison yields false.
				bool match = Equals(other);

				if (!match)
					return false;

				BackgroundOptions backOp = this.BackgroundOptions;
				BackgroundOptions backOp2 = other.BackgroundOptions;
				match = ((backOp == null && backOp2 == null) || (backOp != null && backOp2 != null));
				if (match && backOp != null)
				{
					match &= backOp.Equals(backOp2);
				}
				if (match)
				{
					TextOptions txtOp = this.Options;
					TextOptions txtOp2 = other.Options;
					match &= ((txtOp == null && txtOp2 == null) || (txtOp != null && txtOp2 != null));
					if (match && txtOp != null)
					{
						match = txtOp.Equals(txtOp2);
					}
				}

				return match;
			}
			catch
			{
				return false;
			}
		}
		#endregion


		#region Private Methods

		/// <summary>
		/// Finds all of the lyric sections that are available for the song.
		/// </summary>
		private void FindLyricsParts()
		{
			string lyrics = this.Lyrics;
			// RTF lyrics are reduced to plain text before splitting; a parse failure becomes a
			// CorruptedSongException naming this song.
			if (Lyrics.StartsWith("{\\rtf"))
			{
				try
				{
					RtfReader rtfreader = new RtfReader(this.Lyrics);
					RtfDestination document = rtfreader.ReadGraph();
					lyrics = document.PlainText;
				}
				catch (Exception ex)
				{
					throw new CorruptedSongException(this, ex);
				}
			}

			m_lyricParts = new List<string>();

			StringBuilder sb = new StringBuilder();
			// Tag maps are rebuilt from scratch on each split, so tags removed from the lyrics
			// disappear.
			this.TaggedItems.Clear();
			this.TaggedItemIndices.Clear();

			using (StringReader sr = new StringReader(lyrics))
			{
				string line = null;
				string currentTag = null;
				bool readingBlockOfText = false;
				// The index that the block now being read will have in the parts list;
				// HandleEmptyLines advances it.
				int itemIndex = 0;
				while((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					// Check for empty lines.
					if (line.Length == 0)
					{
						this.HandleEmptyLines(ref sb, ref currentTag, ref readingBlockOfText, ref itemIndex);
					}
					else
					{
						// Inside a block, every non-empty line is text, so a <tag> line there is
						// kept as a lyric line rather than read as a tag.
						if (readingBlockOfText)
						{
							sb.AppendLine(line);
						}
						else if (line.StartsWith("<") && line.EndsWith(">"))
						{
							currentTag = line.ToLower();
						}
						else
						{
							readingBlockOfText = true;
							sb.AppendLine(line);
						}
					}
				}

				// A final block with no blank line after it is still added. For "<chorus>", "La",
				// "", "Verse", "", "<chorus>" the parts are "La", "Verse", then "La" again, taken
				// from the tag map.
				if (sb.Length != 0)
				{
					m_lyricParts.Add(sb.ToString());
				}
				else
				{
	                if(currentTag != null && this.TaggedItems.ContainsKey(currentTag))
					{
						m_lyricParts.Add(this.TaggedItems[currentTag]);
					}
				}
			}
		}

		/// <summary>
		/// Ends the current block. A finished block is added and, if tagged, stored under its tag
		/// with its index. With no block, a known tag repeats its stored text, and an unknown tag
		/// or extra blank line adds nothing. Everything is then reset for the next block.
		/// </summary>
		private void HandleEmptyLines(ref StringBuilder part, ref string currentTag, ref bool readingBlock, ref int itemIndex)
		{
			if (readingBlock)
			{
				m_lyricParts.Add(part.ToString());
				if (currentTag != null)
				{
					this.TaggedItems[currentTag] = part.ToString();
					this.TaggedItemIndices[currentTag] = itemIndex;
				}
			}
			else if(currentTag != null && this.TaggedItems.ContainsKey(currentTag))
			{
				m_lyricParts.Add(this.TaggedItems[currentTag]);
			}

			readingBlock = false;
			currentTag = null;
			part = new StringBuilder();
			itemIndex = m_lyricParts.Count;
		}

		private void DrawAuthorsAndCopyright(Graphics graphics, ApplicationOptions options, TextOptions textOptions)
		{
			if (!options.SongsOptions2.ShowCopyright)
				return;
			
			string credits = this.Authors + "\r\n" + this.Copyright;
			if(!string.IsNullOrEmpty(this.Copyright) && !string.IsNullOrEmpty(options.GeneralOptions.CclLicenseNumber))
			{
				credits += " (" + options.GeneralOptions.CclLicenseNumber + ")";
			}

			textOptions.FontHeight = 25;
			textOptions.FontStyle = FontStyle.Regular;
			textOptions.VerticalAlignment = StringAlignment.Center;
			// The credits occupy the bottom tenth of the clip, so a height of 1080 gives a strip
			// starting at 972 that is 108 high.
			TextToBitmap2 renderer = new TextToBitmap2(graphics, textOptions,
				new RectangleF(graphics.VisibleClipBounds.Left, graphics.VisibleClipBounds.Top + graphics.VisibleClipBounds.Height * 0.9f,
					graphics.VisibleClipBounds.Width, graphics.VisibleClipBounds.Height * 0.1f), false);
			renderer.RenderText(credits);
		}
        
		private void DrawSongKey(Graphics graphics, TextOptions textOptions, SongsOptions songsOptions)
		{
			if (!string.IsNullOrEmpty(Key) && songsOptions != null && songsOptions.ShowSongKeyInformation)
			{
				float placementY = graphics.VisibleClipBounds.Top;
				// The key size is a percentage of the clip height, so a size of 10 on a 1080-high
				// clip gives a 108-high strip at the top or the bottom.
				float height = (songsOptions.SongKeySize / 100.0f) * graphics.VisibleClipBounds.Height;
				if (songsOptions.SongKeyAlignment == TextAlignment.Bottom)
				{
					placementY = graphics.VisibleClipBounds.Bottom - height;
				}

				textOptions.FontHeight = 50;
				textOptions.HorizontalAlignment = StringAlignment.Far;
				textOptions.FontColour = songsOptions.SongKeyColour;
				textOptions.FontStyle = FontStyle.Regular;
				TextToBitmap2 renderer = new TextToBitmap2(graphics, textOptions,
					new RectangleF(graphics.VisibleClipBounds.Left, placementY,
						graphics.VisibleClipBounds.Width * 0.98f, height), false);
				renderer.RenderText(Key);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the item being displayed.
		/// </summary>
		public string Name
		{
			get
			{
				return Title;
			}
		}

		/// <summary>
		/// Maps a lower-case "&lt;tag&gt;" to its block text, and the index map below maps it to
		/// its position in the parts list; neither is saved to XML.
		/// </summary>
		[XmlIgnore]
		private Dictionary<string, string> TaggedItems { get; set; }

		[XmlIgnore]
		private Dictionary<string, int> TaggedItemIndices { get; set; }

		#endregion

		#region Static Methods
		private static RectangleF CalculateBounds(Graphics graphics)
		{
			// The lyrics take 95% of the width, centred, and the top 90% of the height, leaving
			// the bottom strip for the credits; a width of 1920 gives 1824 wide with a 48 indent.
			float width = graphics.VisibleClipBounds.Width * 0.95f;
			float height = graphics.VisibleClipBounds.Height * 0.9f;
			float leftIndent = (graphics.VisibleClipBounds.Width - width) / 2;
			float left = graphics.VisibleClipBounds.Left + leftIndent;
			float top = graphics.VisibleClipBounds.Top;
			return new RectangleF(left, top, width, height);
		}

		private static bool PerformMatch(string needle, string haystack)
		{
            string matchHaystack = haystack;
		    // In accent-safe mode, both strings pass through RemoveDiacritics; otherwise only the
		    // haystack is lower-cased, so the match ignores case only when the search text is
		    // already lower-case.
		    if (NorbeRaSystem.Options != null && NorbeRaSystem.Options.GeneralOptions != null &&
		        NorbeRaSystem.Options.GeneralOptions.UseAccentSafeSearching)
		    {
		        matchHaystack = StringHelpers.RemoveDiacritics(haystack, true, false);
		        needle = StringHelpers.RemoveDiacritics(needle, true, false);
		    }
		    else
		    {
		        matchHaystack = haystack.ToLowerInvariant();
            }
            

            // An ordinal substring test, so empty search text always matches.
            return matchHaystack.Contains(needle);
		}

		#endregion

		/// <summary>
		/// Returns false, starting nothing, while already playing. The file name must form a valid
		/// Uri (an absolute path), or the Uri constructor throws.
		/// </summary>
		private bool PlayAudio()
		{
			if (this.State != PlayableState.Playing)
			{
				this.State = PlayableState.Playing;
				// Manual load and unload behaviour lets Play and Stop control the player directly,
				// since it is never placed in a visual tree.
				m_mediaPlayer = new MediaElement()
				{
					Source = new Uri(this.StoreSoundTrackFileName),
					LoadedBehavior = MediaState.Manual, 
					UnloadedBehavior = MediaState.Manual,
				};
				m_mediaPlayer.MediaEnded += (s, e) =>
				{
					if (this.Repeat)
					{
						// With Repeat on, the track is rewound to the start and played again, and
						// State stays Playing.
						m_mediaPlayer.Position = TimeSpan.FromMilliseconds(0);
						m_mediaPlayer.Play();
					}
					else
					{
						this.Stop();
						this.Stopped?.Invoke(this, EventArgs.Empty);
					}
				};
				m_mediaPlayer.Play();
				
				return true;
			}
			return false;
		}
    }

    /// <summary>
    /// Name and value are both passed through CleanupString on assignment.
    /// </summary>
    [Serializable]
    public class SongProperty
    {
        private string m_name;
        private string m_value;

        public string Name
        {
            get { return m_name; }
            set { m_name = StringHelpers.CleanupString(value); }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = StringHelpers.CleanupString(value); }
        }
    }
}
