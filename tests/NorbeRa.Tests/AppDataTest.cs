/*
 * Base class for tests that use the library's application data folder. The constructor deletes
 * that folder and creates it again empty, then makes a new scratch folder under the temp path with
 * a unique name. Dispose deletes both folders, so nothing is left between tests. WriteBible builds
 * a small Bible XML file in the scratch folder. The AppData collection runs these tests one at a
 * time, because they all share the one data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NorbeRa.BibleSupport;
using Xunit;

namespace NorbeRa.Tests
{
    /// <summary>
    /// Tests that use NorbeRa's data folder (CommonApplicationData/NorbeRa) run one at a time,
    /// start with it empty and remove it afterwards.
    /// </summary>
    public abstract class AppDataTest : IDisposable
    {
        protected AppDataTest()
        {
            Cleanup();
            Directory.CreateDirectory(NorbeRaSystem.ApplicationDataFolder);
            Scratch = Path.Combine(Path.GetTempPath(), "NorbeRaTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Scratch);
        }

        protected string Scratch { get; }

        public virtual void Dispose()
        {
            Cleanup();
            Directory.Delete(Scratch, true);
        }

        private static void Cleanup()
        {
            if (Directory.Exists(NorbeRaSystem.ApplicationDataFolder))
                Directory.Delete(NorbeRaSystem.ApplicationDataFolder, true);
        }

        /// <summary>
        /// Writes a small Bible: Genesis 1 to 2 and Exodus 1, each verse reading "Gc:v" or "Ec:v".
        /// </summary>
        protected string WriteBible(string filename, string name, string displayName)
        {
            var xml = new StringBuilder();
            xml.AppendFormat("<bible name=\"{0}\" displayName=\"{1}\"><copyright>Public domain</copyright>", name, displayName);
            // Genesis gets chapters 1 and 2 and Exodus gets chapter 1, with verse counts taken
            // from each book's Verses table; verse 3 of Genesis 2 reads "G2:3".
            foreach (var (book, letter, chapters) in new[] { (BibleBook.Books[0], "G", 2), (BibleBook.Books[1], "E", 1) })
            {
                xml.AppendFormat("<book name=\"{0}\">", book.NeutralName);
                for (int c = 1; c <= chapters; c++)
                {
                    xml.AppendFormat("<chapter number=\"{0}\">", c);
                    for (int v = 1; v <= book.Verses[c - 1]; v++)
                        xml.AppendFormat("<verse number=\"{0}\">{1}{2}:{0}</verse>", v, letter, c);
                    xml.Append("</chapter>");
                }
                xml.Append("</book>");
            }
            xml.Append("</bible>");
            string path = Path.Combine(Scratch, filename);
            File.WriteAllText(path, xml.ToString());
            return path;
        }
    }

    /// <summary>
    /// DisableParallelization also keeps this collection from running alongside tests in any other
    /// collection.
    /// </summary>
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }
}
