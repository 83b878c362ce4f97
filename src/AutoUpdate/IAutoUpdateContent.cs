using System;

namespace NorbeRa.AutoUpdate
{
    [Flags]
    public enum AutoUpdateMode
    {
        Automatic = 0x01,
        Manual = 0x02,
        /// <summary>
        /// Dual is Automatic | Automatic's partner Manual (0x01 | 0x02), so a test for either flag
        /// succeeds on Dual.
        /// </summary>
        Dual = 0x03
    }

    /*
     * Interface to mark content that is updated automatically, these could be
     * a news ticker, weather view, etc
     */
    public interface IAutoUpdateContent : IContentItem, IDisposable
    {
        event EventHandler ContentUpdated;

        int UpdateInterval { get; set; }
        AutoUpdateMode UpdateMode { get; set; }
        void Update();

        void Start();
        void Stop();
    }
}
