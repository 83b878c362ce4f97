using System;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Multimedia options
    /// </summary>
    [Serializable]
    public class MultimediaOptions : ICloneable {
        #region Constructors

        /// <summary>
        ///     Constructs a new MultimediaOptions class
        /// </summary>
        public MultimediaOptions() {
            // Five updates per second by default; there is no range check, so zero or negative
            // values are stored as given.
            AutoUpdateFrequency = 5;
            UseVideoOptimisations = false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the auto update frequency.
        /// </summary>
        /// <value>The auto update speed (number of updates per second).</value>
        public int AutoUpdateFrequency { get; set; }

        /// <summary>
        /// Gets or sets whether to use video rendering optimisations
        /// </summary>
        public bool UseVideoOptimisations { get; set; }
        #endregion
        #region ICloneable Members

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public MultimediaOptions Clone() {
            // Every property must be listed here, or the clone carries the constructor default.
            return new MultimediaOptions {
                            AutoUpdateFrequency = AutoUpdateFrequency,
                            UseVideoOptimisations = UseVideoOptimisations
                        };
        }

        object ICloneable.Clone() {
            return Clone();
        }
        #endregion
    }
}
