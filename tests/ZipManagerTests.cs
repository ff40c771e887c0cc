/*
 * Runs ZipManager against a throwaway temp tree built for each test, which holds a file, a nested
 * file and an empty folder, and which Dispose removes. Archives are read back with SharpZipLib to
 * check entry names, and extracted files are read to check content. The tests cover folder and
 * list zipping, deleting the source after success, failing without leftovers, passwords, and
 * extraction refusing entries that would land outside the output folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using QuaviNix.Macro.Util.Compress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Macro.Util.Tests
{
    public class ZipManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ziptest-" + Guid.NewGuid().ToString("N"));
        private readonly string pkg;

        public ZipManagerTests()
        {
            // pkg/a.txt, pkg/sub/b.txt and the empty leaf folder pkg/empty
            pkg = Path.Combine(root, "pkg");
            Directory.CreateDirectory(Path.Combine(pkg, "sub"));
            Directory.CreateDirectory(Path.Combine(pkg, "empty"));
            File.WriteAllText(Path.Combine(pkg, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(pkg, "sub", "b.txt"), "beta");
        }

        public void Dispose()
        {
            // The recursive delete also removes archives and extraction output written under root.
            Directory.Delete(root, true);
        }

        private static List<string> EntryNames(string zip)
        {
            using (ZipFile file = new ZipFile(zip))
            {
                // Names are sorted so the assertions do not depend on entry order in the archive.
                return file.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToList();
            }
        }

        [Fact]
        public void ZipsFolderWithNestedAndEmptyFoldersThenDeletesIt()
        {
            string zip = Path.Combine(root, "pkg.zip");

            // The final true asks for the source folder to be deleted after success; entries carry
            // the "pkg/" prefix, and the empty folder is stored as a name ending in "/".
            Assert.True(ZipManager.ZipFiles(pkg, zip, "", true));

            Assert.Equal(new[] { "pkg/a.txt", "pkg/empty/", "pkg/sub/b.txt" }, EntryNames(zip));
            Assert.False(Directory.Exists(pkg));
        }

        [Fact]
        public void ZipOfMissingFolderGivesFalseAndNoArchive()
        {
            string zip = Path.Combine(root, "none.zip");

            // A missing folder gives false and leaves no archive file behind.
            Assert.False(ZipManager.ZipFiles(Path.Combine(root, "missing"), zip));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void ZipsChosenFilesUnderTheirListedNames()
        {
            string zip = Path.Combine(root, "list.zip");

            // Listed paths are relative to pkg and stored as listed, without the "pkg/" prefix.
            Assert.True(ZipManager.ZipFiles(pkg, new List<string> { "sub/b.txt" }, zip, "pw", false));

            Assert.Equal(new[] { "sub/b.txt" }, EntryNames(zip));
        }

        [Fact]
        public void ZipOfListWithMissingFileGivesFalseAndNoArchiveAndKeepsFolder()
        {
            string zip = Path.Combine(root, "list.zip");

            // One missing listed file fails the whole call: no archive is left, and the delete
            // flag does not remove the folder.
            Assert.False(ZipManager.ZipFiles(pkg, new List<string> { "a.txt", "nope.txt" }, zip, "", true));
            Assert.False(File.Exists(zip));
            Assert.True(Directory.Exists(pkg));
        }

        [Fact]
        public void UnzipsFilesAndEmptyFoldersThenDeletesZip()
        {
            string zip = Path.Combine(root, "pkg.zip");
            // The trailing separator is required because the output path is joined to entry names
            // as is.
            string output = Path.Combine(root, "out") + Path.DirectorySeparatorChar;
            ZipManager.ZipFiles(pkg, zip, "pw");

            // The extracted tree keeps the "pkg" prefix and the empty folder, and the delete flag
            // removes the zip.
            Assert.True(ZipManager.UnZipFiles(zip, output, "pw", true));

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(output, "pkg", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(output, "pkg", "sub", "b.txt")));
            Assert.True(Directory.Exists(Path.Combine(output, "pkg", "empty")));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void UnzipWithWrongPasswordFailsAndKeepsZipThenRightPasswordSucceedsInSameFolder()
        {
            string zip = Path.Combine(root, "pkg.zip");
            string output = Path.Combine(root, "out") + Path.DirectorySeparatorChar;
            ZipManager.ZipFiles(pkg, zip, "pw");

            // A wrong password gives false and keeps the zip despite the delete flag, so the
            // second call can still read it into the same folder.
            Assert.False(ZipManager.UnZipFiles(zip, output, "bad", true));
            Assert.True(ZipManager.UnZipFiles(zip, output, "pw"));

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(output, "pkg", "a.txt")));
        }

        [Fact]
        public void UnzipRejectsRootedAndParentEntriesWithoutWritingOutside()
        {
            string output = Path.Combine(root, "out", "in") + Path.DirectorySeparatorChar;
            string rooted = Path.Combine(root, "rooted.txt");
            // One name climbs to the parent folder; the other is an absolute path under root.
            foreach (string name in new[] { "../evil.txt", rooted })
            {
                string zip = Path.Combine(root, "bad.zip");
                // the writer drops a leading '/', so each name goes in masked and is put back after
                string masked = "_" + name.Substring(1);
                using (ZipOutputStream zipOut = new ZipOutputStream(File.Create(zip)))
                {
                    zipOut.PutNextEntry(new ZipEntry(masked));
                    zipOut.Write(new byte[] { 1 }, 0, 1);
                }
                // Code page 28591 maps each byte to one character and back, and the masked name
                // has the same length as the real one, so the replace edits bytes in place without
                // shifting offsets.
                Encoding latin1 = Encoding.GetEncoding(28591);
                File.WriteAllBytes(zip, latin1.GetBytes(latin1.GetString(File.ReadAllBytes(zip)).Replace(masked, name)));

                Assert.False(ZipManager.UnZipFiles(zip, output));
            }
            // "../evil.txt" resolved from out/in/ would land at out/evil.txt, so that file must
            // not exist.
            Assert.False(File.Exists(Path.Combine(root, "out", "evil.txt")));
            Assert.False(File.Exists(rooted));
        }

        [Fact]
        public void UnzipOfMissingZipGivesFalse()
        {
            // A zip path that does not exist gives false.
            Assert.False(ZipManager.UnZipFiles(Path.Combine(root, "none.zip"), root + Path.DirectorySeparatorChar));
        }
    }
}
