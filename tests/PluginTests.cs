/*
 * These tests drive the iPhoneNetWrapper plug-in only through IPlugin, against a phone played by a
 * fresh temporary folder. xUnit builds a new instance for each test, so the constructor creates
 * Root/Docs with a 40000-byte a.bin and an empty sub, points IPHONE_ROOT at it and clears the
 * shared progress callback. Dispose then removes both the phone folder and the local copy. The
 * tests cover listing, copying with progress, overwrite and cancel, the results of opening a file,
 * and the refusal of every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MosTech.TotalCommander;
using TotalCommander.Plugin.iPhoneNet;
using Xunit;

namespace Tests
{
    // One class, since IPHONE_ROOT and the progress callback are process-wide.
    public class PluginTests: IDisposable
    {
        /// <summary>
        /// A new GUID folder per instance keeps the tests from meeting each other's files.
        /// </summary>
        private readonly string phone = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string local;
        private readonly byte[] content = new byte[40000];
        private readonly IPlugin plugin = new iPhoneNetWrapper();

        public PluginTests()
        {
            Directory.CreateDirectory(Path.Combine(phone, "Root", "Docs", "sub"));
            // The fixed seed 1 fills the file with the same bytes on every run.
            new Random(1).NextBytes(content);
            File.WriteAllBytes(Path.Combine(phone, "Root", "Docs", "a.bin"), content);
            // The copy target sits beside the phone folder, not inside it, so it never shows up in
            // phone listings.
            local = phone + ".copy";
            Environment.SetEnvironmentVariable("IPHONE_ROOT", phone);
            // The callback is static, so one set by an earlier test would otherwise still be
            // active.
            MtcManager.ProgressCallback = null;
        }

        public void Dispose()
        {
            Directory.Delete(phone, true);
            File.Delete(local);
        }

        /// <summary>
        /// Each entry is rendered as "name attributes size", using search index 1, and the search
        /// is closed after the last entry.
        /// </summary>
        private List<string> List(string path)
        {
            List<string> entries = new List<string>();
            for (FindFileInfo entry = plugin.FindFirst(1, path); entry != null; entry = plugin.FindNext(1))
            {
                entries.Add(entry.Name + " " + entry.Attributes + " " + entry.Size);
            }
            plugin.FindClose(1);
            return entries;
        }

        [Fact]
        public void ListsPhoneFolderAndPluginRoot()
        {
            // "." and ".." come first, then the names in ordinal order. Directories show size 0,
            // and the file shows Normal with its 40000 bytes.
            string[] folder = { ". Directory 0", ".. Directory 0", "a.bin Normal 40000", "sub Directory 0" };
            Assert.Equal(folder, List("\\iPhone\\Root\\Docs"));
            // Repeating the listing checks that a closed search can be started again with the same
            // result.
            Assert.Equal(folder, List("\\iPhone\\Root\\Docs"));
            // A path outside \iPhone is expected to list a fixed root, which includes Mobile even
            // though the phone folder has none.
            Assert.Equal(new[] { ". Directory 0", "Root Directory 0", "Mobile Directory 0" }, List("X:\\"));
            // A missing folder makes the phone count as disconnected, so no search starts.
            Environment.SetEnvironmentVariable("IPHONE_ROOT", phone + ".none");
            Assert.Null(plugin.FindFirst(2, "\\iPhone\\Root\\Docs"));
        }

        [Fact]
        public void CopiesFileWithProgressAndOverwriteRule()
        {
            // Starting at -1 proves a report arrived, and the final report must then be 100.
            int lastPercent = -1;
            MtcManager.ProgressCallback = delegate(string source, string target, int percent)
            {
                lastPercent = percent;
                return false;
            };
            Assert.Equal(CopyOpResult.OK, plugin.GetFile("\\iPhone\\Root\\Docs\\a.bin", local, 0));
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Equal(100, lastPercent);
            // An existing target without OVERWRITE must give FILE_EXISTS and keep "kept"
            // unchanged.
            File.WriteAllText(local, "kept");
            Assert.Equal(CopyOpResult.FILE_EXISTS, plugin.GetFile("\\iPhone\\Root\\Docs\\a.bin", local, 0));
            Assert.Equal("kept", File.ReadAllText(local));
            Assert.Equal(CopyOpResult.OK, plugin.GetFile("\\iPhone\\Root\\Docs\\a.bin", local, CopyFlags.OVERWRITE));
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.Equal(CopyOpResult.FILE_NOTFOUND, plugin.GetFile("\\iPhone\\Root\\Docs\\none", local, CopyFlags.OVERWRITE));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void CancelledCopyLeavesNoFile(int cancelFrom)
        {
            // With cancelFrom 0 the first report cancels. With 1, a 0% report passes and the next
            // report at 1% or more cancels. Either way the partial copy must be gone.
            MtcManager.ProgressCallback = delegate(string source, string target, int percent)
            {
                return percent >= cancelFrom;
            };
            Assert.Equal(CopyOpResult.COPYABORT, plugin.GetFile("\\iPhone\\Root\\Docs\\a.bin", local, 0));
            Assert.False(File.Exists(local));
        }

        [Fact]
        public void OpenGivesResultByFileVerbAndPhone()
        {
            string file = "\\iPhone\\Root\\Docs\\a.bin";
            string missing = "\\iPhone\\Root\\Docs\\none";
            // An existing file with "open" gives EXEC_YOURSELF. A missing file gives
            // FILE_NOTFOUND, another verb gives EXEC_ERROR, and so does a disconnected phone.
            Assert.Equal(ExecOpResult.EXEC_YOURSELF, plugin.ExecuteFile(ref file, "open"));
            Assert.Equal(ExecOpResult.FILE_NOTFOUND, plugin.ExecuteFile(ref missing, "open"));
            Assert.Equal(ExecOpResult.EXEC_ERROR, plugin.ExecuteFile(ref file, "properties"));
            Environment.SetEnvironmentVariable("IPHONE_ROOT", phone + ".none");
            Assert.Equal(ExecOpResult.EXEC_ERROR, plugin.ExecuteFile(ref file, "open"));
        }

        [Fact]
        public void RefusesEveryChangeAndGivesName()
        {
            // A real local file makes sure PutFile's refusal is not caused by a missing source.
            File.WriteAllText(local, "local");
            string file = "\\iPhone\\Root\\Docs\\a.bin";
            Assert.Equal(CopyOpResult.COPY_NOTSUPPORTED, plugin.PutFile(local, file, CopyFlags.OVERWRITE));
            Assert.Equal(CopyOpResult.COPY_NOTSUPPORTED, plugin.RenameMoveFile(file, file + "2", true, true));
            Assert.False(plugin.CreateDirectory("\\iPhone\\Root\\Docs\\new"));
            Assert.False(plugin.DeleteFile(file));
            Assert.False(plugin.RemoveDirectory("\\iPhone\\Root\\Docs\\sub"));
            // Two entries, a.bin and sub, show that nothing was created, renamed or removed.
            Assert.Equal(2, Directory.GetFileSystemEntries(Path.Combine(phone, "Root", "Docs")).Length);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(phone, "Root", "Docs", "a.bin")));
            Assert.Equal("iPhone", plugin.PluginName());
        }
    }
}
