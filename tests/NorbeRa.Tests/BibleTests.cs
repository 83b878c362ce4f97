using System.IO;
using System.Linq;
using NorbeRa.BibleSupport;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class BibleTests : AppDataTest
    {
        [Fact]
        public void AnInstalledBibleLooksUpAPassageAcrossAChapterBoundary()
        {
            string file = WriteBible("TST-1-0-0.xml", "TST", "Test Bible");
            var manager = new BibleManager();

            Assert.True(manager.InstallBible(file, out IBible bible, out string reason), reason);
            Assert.Equal("Test Bible", manager.GetBible("tst").DisplayName);

            BibleBook genesis = BibleBook.Books[0];
            var reference = new ScriptureReference(genesis, 1, 30, genesis, 2, 2);
            bible.PopulateScriptureReference(reference);

            Assert.Same(bible, reference.Bible);
            Assert.Equal(new[] { "Genesis 1:30 G1:30", "Genesis 1:31 G1:31", "Genesis 2:1 G2:1", "Genesis 2:2 G2:2" },
                reference.Verses.Select(v => v.ToString()));
        }
    }
}
