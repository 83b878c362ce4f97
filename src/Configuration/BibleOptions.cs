using System;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     The Bible specific options
    /// </summary>
    [Serializable]
    public class BibleOptions : ICloneable {
        #region Constructors

        /// <summary>
        ///     Constructs a new BibleOptions class
        /// </summary>
        public BibleOptions() {
            // All display flags default to true, so a new instance shows the reference, version
            // and verse numbers; DefaultBible stays null until it is set.
            ShowReference = true;
            ShowReferenceOnNewLine = true;
            ShowVersion = true;
            ShowVerseNumbers = true;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the name of the default Bible.
        /// </summary>
        /// <value>The name of the default Bible.</value>
        public string DefaultBible { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [show reference].
        /// </summary>
        /// <value><c>true</c> if [show reference]; otherwise, <c>false</c>.</value>
        public bool ShowReference { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [show reference on new line].
        /// </summary>
        /// <value><c>true</c> if [show reference on new line]; otherwise, <c>false</c>.</value>
        public bool ShowReferenceOnNewLine { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [show version].
        /// </summary>
        /// <value><c>true</c> if [show version]; otherwise, <c>false</c>.</value>
        public bool ShowVersion { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [show verse numbers].
        /// </summary>
        /// <value><c>true</c> if [show verse numbers]; otherwise, <c>false</c>.</value>
        public bool ShowVerseNumbers { get; set; }
        #endregion
        #region ICloneable Members

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public BibleOptions Clone() {
            // Every property is copied by hand; a property added to the class must be added here
            // too, or clones get the constructor default instead.
            return new BibleOptions {
                DefaultBible = DefaultBible,
                ShowReference = ShowReference,
                ShowReferenceOnNewLine = ShowReferenceOnNewLine,
                ShowVersion = ShowVersion,
                ShowVerseNumbers = ShowVerseNumbers
            };
        }

        /// <summary>
        /// The explicit ICloneable implementation forwards to the typed Clone, so both routes give
        /// the same copy.
        /// </summary>
        object ICloneable.Clone() {
            return Clone();
        }
        #endregion
    }
}
