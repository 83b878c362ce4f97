using System.Collections.Generic;

namespace NorbeRa.Licensing
{
    /// <summary>
    /// The licences registered for NorbeRa. The product's licence key algorithm is not part of this
    /// library, so no registered licence can be verified here: the licence is never valid, and
    /// without a valid licence no feature is licensed.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// One shared instance, so every caller sees the same License object.
        /// </summary>
        private static readonly License s_registeredLicense = new License();

        public static License RegisteredLicense
        {
            get { return s_registeredLicense; }
        }

        public static IEnumerable<string> FeatureLicenses
        {
            // A new empty array on each call, so no feature is ever listed.
            get { return new string[0]; }
        }
    }

    public sealed class License
    {
        public bool IsValid
        {
            get { return false; }
        }
    }
}
