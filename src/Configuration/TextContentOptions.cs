using System;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Content options for the application
    /// </summary>
    public class TextContentOptions : ICloneable{
        /// <summary>
        /// Both child objects are created up front because Clone dereferences them; setting either
        /// to null makes Clone throw.
        /// </summary>
        public TextContentOptions() {
            this.TextOptions = new TextOptions();
            this.BackgroundOptions = new BackgroundOptions();
        }

        /// <summary>
        ///     Gets or sets the text options.
        /// </summary>
        /// <value>The text options.</value>
        public TextOptions TextOptions { get; set; }

        /// <summary>
        ///     Gets or sets the background options.
        /// </summary>
        /// <value>The background options.</value>
        public BackgroundOptions BackgroundOptions { get; set; }

        /// <summary>
        /// Calls each child's own Clone instead of sharing the references; it is virtual so derived
        /// classes can override it.
        /// </summary>
        public virtual TextContentOptions Clone() {
            return new TextContentOptions {
                            TextOptions = this.TextOptions.Clone(),
                            BackgroundOptions = this.BackgroundOptions.Clone(),
                        };
        }

        object ICloneable.Clone() {
            return Clone();
        }
    }
}
