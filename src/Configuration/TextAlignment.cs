namespace NorbeRa.Configuration {
    /// <summary>
    ///     Where overlay text is placed on the screen (OverlayOptions.Alignment)
    /// </summary>
    public static class TextAlignment {
        public const int Top = 0;
        public const int Bottom = 1;
    }
}
