/*
 * Declares the shared Bible types: interfaces for a Bible, an encrypted Bible and a manager that
 * installs, removes and looks up Bibles, plus value types for a verse and a decryption record, and
 * an exception for bad Bible files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NorbeRa.UpdateManagement;
using NorbeRa;

namespace NorbeRa.BibleSupport
{
    public interface IProtectedBible
    {
        string LicenseId { get; }
        BibleDecryptionRecord DecryptionRecord { get; }
        Stream Decrypt(string path);
    }

    public struct BibleDecryptionRecord
    {
        public string IV;
        public string Key;
    }

    public struct ScriptureVerse
    {
        public ScriptureVerse(string bookName, int chapter, int verse, string text)
            : this()
        {
            Book = bookName;
            Chapter = chapter;
            Verse = verse;
            Text = text;
        }

        public string Book { get; private set; }
        public int Chapter { get; private set; }
        public int Verse { get; private set; }
        public string Text { get; private set; }

        public override string ToString()
        {
            // Book "Psalms", chapter 23, verse 1 gives "Psalms 23:1 " followed by the verse text.
            return string.Format("{0} {1}:{2} {3}", Book, Chapter, Verse, Text);
        }
    }

    public enum BibleViewOrientation
    {
        Vertical,
        Horizontal
    }

    public interface IBible
    {
        string Name { get; }
        string DisplayName { get; }
        string CopyrightRTF { get; }
        Version Version { get; }
        string Filename { get; }
        void PopulateScriptureReference(ScriptureReference reference);
    }

    public interface IBibleManager
    {
        IBible[] InstalledBibles { get; }

        bool InstallBible(string biblePath, out IBible bible, out string reason);
        bool InstallBible(BibleDownload download, string biblePath, out IBible bible, out string reason);

        bool UninstallBible(IBible bible);

        bool IsBibleInstalled(string filename, out IBible bible, out bool isEarlierVersion, out string currentFilename);

        void AddInternetBible(IInternetBible bible);

        IBible GetBible(string name);
    }

    /// <summary>
    /// A Bible read over the Internet, handed in by a plugin.
    /// </summary>
    public interface IInternetBible : IBible
    {
    }

    public class InvalidBibleFileException : NorbeRaException
    {
        /// <summary>
        /// The message always goes through string.Format, so text holding a lone brace throws
        /// FormatException even when no args are passed.
        /// </summary>
        public InvalidBibleFileException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
