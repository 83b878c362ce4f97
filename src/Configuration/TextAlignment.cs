namespace NorbeRa.Configuration {
    /// <summary>
    ///     Where overlay text or a song's key is placed on the screen (OverlayOptions.Alignment, SongsOptions.SongKeyAlignment)
    /// </summary>
    public static class TextAlignment {
        /// <summary>
        /// These are plain int constants, and the options classes store them as ints.
        /// </summary>
        public const int Top = 0;
        public const int Bottom = 1;
    }
}
