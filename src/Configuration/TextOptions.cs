using System;
using System.Xml.Serialization;
using System.Drawing;

namespace NorbeRa.Configuration
{
    /// <summary>
    /// Defines the format used for text such as the entries on a song.
    /// </summary>
    [Serializable]
    public class TextOptions : ICloneable
	{
		/// <summary>
		/// WrapText is not set here, so it defaults to false.
		/// </summary>
		public TextOptions()
		{
			FontName = "Arial";
			FontStyle = FontStyle.Regular;
			FontColour = Color.White;
			FontHeight = 10;
			Outline = false;
			OutlineWidth = 1;
			OutlineColour = Color.Black;
			Shadow = false;
			ShadowWidth = 1;
			ShadowColour = Color.Black;
			HorizontalAlignment = StringAlignment.Center;
			VerticalAlignment = StringAlignment.Center;
		}

		/// <summary>
		/// The name of the text font to use
		/// </summary>
		public string FontName { get; set; }

		/// <summary>
		/// The style information of the text font such as Regular or Bold
		/// </summary>
		public FontStyle FontStyle { get; set; }
		/// <summary>
		/// The colour to use for the text font
		/// </summary>
		[XmlIgnore]
		public Color FontColour { get; set; }
		/// <summary>
		/// XmlSerializer skips Color, so each colour is stored as a packed ARGB int under the
		/// colour's own element name. Browsable(false) keeps the int out of property grids.
		/// Color.Black is stored as -16777216.
		/// </summary>
		[XmlElement("FontColour"), System.ComponentModel.Browsable(false)]
		public int IntFontColour { get { return FontColour.ToArgb(); } set { FontColour = Color.FromArgb(value); } }

		/// <summary>
		/// The height (size) of the text font
		/// </summary>
		public float FontHeight { get; set; }

		/// <summary>
		/// Whether to draw an outline around the text
		/// </summary>
		public bool Outline { get; set; }
		/// <summary>
		/// For an outline, the number of pixels width of the lines outlining the text
		/// </summary>
		public int OutlineWidth { get; set; }
		/// <summary>
		/// The colour of the outline lines around the text
		/// </summary>
		[XmlIgnore]
		public Color OutlineColour { get; set; }
		[XmlElement("OutlineColour"), System.ComponentModel.Browsable(false)]
		public int IntOutlineColour { get { return OutlineColour.ToArgb(); } set { OutlineColour = Color.FromArgb(value); } }

		/// <summary>
		/// Whether to draw a shadow behind the text
		/// </summary>
		public bool Shadow { get; set; }
		/// <summary>
		/// For the shadow, the number of pixels to offset the "shadow" text away from the foreground text
		/// </summary>
		public int ShadowWidth { get; set; }
		/// <summary>
		/// The colour of the shadow behind the text
		/// </summary>
		[XmlIgnore]
		public Color ShadowColour { get; set; }
		[XmlElement("ShadowColour"), System.ComponentModel.Browsable(false)]
		public int IntShadowColour { get { return ShadowColour.ToArgb(); } set { ShadowColour = Color.FromArgb(value); } }

		/// <summary>
		/// Whether word wrap the text so that all text fits within the boundaries given for the text.
		/// </summary>
		public bool WrapText { get; set; }

		/// <summary>
		/// The horizontal alignment of the text within the boundaries given for the text.
		/// </summary>
		public StringAlignment HorizontalAlignment { get; set; }
		/// <summary>
		/// The vertical alignment of the text within the boundaries given for the text.
		/// </summary>
		public StringAlignment VerticalAlignment { get; set; }

		#region ICloneable Members

		/// <summary>
		/// Clones the <see cref="TextOptions"/> into a new independent object.
		/// </summary>
		/// <returns>A new <see cref="TextOptions"/> object.</returns>
		public virtual TextOptions Clone()
		{
			// This always creates a TextOptions. A subclass must override both Clone, to create
			// its own type, and DoClone, to copy its extra fields.
			TextOptions clone = new TextOptions();
			DoClone(clone);
			return clone;
		}

        /// <summary>
		/// Clones the <see cref="TextOptions"/> into a new independent object.
		/// </summary>
		/// <returns>A new <see cref="Object"/> object.</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
		/// <summary>
		/// Every property has to be copied here. All of them are value types or strings, so the
		/// clone shares no mutable state with the original.
		/// </summary>
		protected virtual void DoClone(TextOptions clone)
		{
			clone.FontName = FontName;
			clone.FontStyle = FontStyle;
			clone.FontColour = FontColour;
			clone.FontHeight = FontHeight;
			clone.Outline = Outline;
			clone.OutlineWidth = OutlineWidth;
			clone.OutlineColour = OutlineColour;
			clone.Shadow = Shadow;
			clone.ShadowWidth = ShadowWidth;
			clone.ShadowColour = ShadowColour;
			clone.WrapText = WrapText;
			clone.HorizontalAlignment = HorizontalAlignment;
			clone.VerticalAlignment = VerticalAlignment;
		}
	}
}
