/*
 * Checks that plugin loading reads the install path from the machine registry, scans the plugins
 * folder there, and registers each plugin type it finds. A real plugin assembly is compiled from
 * PluginSource at run time, next to a file that is not an assembly, so loading must skip the bad
 * file and still pick up the good one. PluginSource declares one class of each kind: song
 * importer, song exporter, internet Bible and protected Bible.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using NorbeRa.BibleSupport;
using NorbeRa.Import;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class PluginTests : AppDataTest
    {
        /// <summary>
        /// Each class returns fixed values that the asserts use to recognise it; the methods
        /// themselves do nothing.
        /// </summary>
        private const string PluginSource = @"
using System; using System.Collections.Generic; using System.IO;
using NorbeRa.BibleSupport; using NorbeRa.Import; using NorbeRa.TextContent;
public class HymnImporter : ISongImporter {
    public string DisplayName { get { return ""Hymn importer""; } }
    public void Import(string path) { }
    public void Import(IEnumerable<string> paths) { }
    public List<ISong> Songs { get { return new List<ISong>(); } }
    public string Filter { get { return ""*.hym""; } }
    public bool MultiSelect { get { return false; } }
}
public class HymnExporter : ISongExporter {
    public string DisplayName { get { return ""Hymn exporter""; } }
    public void Export(List<ISong> songs, string path, ExportedSongCallback callback) { }
    public string SelectDestination() { return null; }
}
public class OnlineBible : IInternetBible {
    public string Name { get { return ""NET""; } }
    public string DisplayName { get { return ""Online Bible""; } }
    public string CopyrightRTF { get { return """"; } }
    public Version Version { get { return new Version(1, 0); } }
    public string Filename { get { return null; } }
    public void PopulateScriptureReference(ScriptureReference reference) { }
}
public class PluginProtectedBible : IProtectedBible {
    public string LicenseId { get { return ""PLUGIN""; } }
    public BibleDecryptionRecord DecryptionRecord { get { return new BibleDecryptionRecord(); } }
    public Stream Decrypt(string path) { return null; }
}";

        public override void Dispose()
        {
            // Removes the install-path value the test wrote; passing false avoids an exception if
            // the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(Constants.AppRegKey, false);
            base.Dispose();
        }

        [Fact]
        public void PluginsInTheInstallFoldersPluginsFolderAreRegistered()
        {
            string plugins = Path.Combine(Scratch, Constants.PluginsDirectory);
            Directory.CreateDirectory(plugins);
            File.WriteAllText(Path.Combine(plugins, "Broken.dll"), "not an assembly");
            // Referencing the application assembly lets the plugin implement its interfaces, and
            // the output path places Hymns.dll inside the plugins folder.
            var parameters = new CompilerParameters(new[] { typeof(NorbeRaSystem).Assembly.Location, "System.dll", "System.Windows.Forms.dll" }, Path.Combine(plugins, "Hymns.dll"));
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, PluginSource);
            // Any compile errors are joined into the failure message.
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.AppRegKey))
                key.SetValue(Constants.AppInstallPathKey, Scratch);
            // A fresh BibleManager, so the internet Bible is registered into a manager this test
            // controls.
            NorbeRaSystem.BibleManager = new BibleManager();
            var importers = new Dictionary<string, ISongImporter>();
            var exporters = new Dictionary<string, ISongExporter>();

            PluginLoader.LoadPlugins(importers, exporters);

            Assert.Equal("*.hym", importers["Hymn importer"].Filter);
            Assert.Equal(new[] { "Hymn exporter" }, exporters.Keys);
            // The Bible is looked up as "net" while its Name is "NET", so the lookup ignores case.
            Assert.Equal("Online Bible", NorbeRaSystem.BibleManager.GetBible("net").DisplayName);
            // Protected Bibles are added to the static ProtectedBibleDefinitions list, not to the
            // manager.
            Assert.Contains(BibleManager.ProtectedBibleDefinitions, b => b.LicenseId == "PLUGIN");
        }
    }
}
