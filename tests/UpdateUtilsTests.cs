/*
 * Checks UpdateUtils on throwaway folders under the temp path: Compress packs a folder into
 * All.zip, and ExtractCompress unpacks the zips of a folder into a target.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using EInvoiceBatchPrint.Utils;
using Xunit;

namespace EInvoiceBatchPrint.Tests
{
    public class UpdateUtilsTests
    {
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void WriteZip(string path, string entryName, string text, DateTime writeTime)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
            {
                writer.Write(text);
            }
            // The time is set after the archive is closed, since writing the zip would change it;
            // ExtractCompress orders the zips by this time.
            File.SetLastWriteTime(path, writeTime);
        }

        [Fact]
        public void CompressPacksEveryFileButZipsAndTheExtractor()
        {
            var folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            File.WriteAllText(Path.Combine(folder, "app.exe.config"), "config");
            File.WriteAllText(Path.Combine(folder, "bin", "lib.dll"), "lib");
            File.WriteAllText(Path.Combine(folder, "old.zip"), "zip");
            File.WriteAllText(Path.Combine(folder, "ZipExtractor.exe"), "extractor");

            UpdateUtils.Compress(folder);

            using (var zip = ZipFile.OpenRead(Path.Combine(folder, "All.zip")))
            {
                // On Linux the names keep the leading '/' that the code trims only as '\'.
                var names = zip.Entries.Select(e => e.FullName.TrimStart('/')).OrderBy(n => n);
                // Subfolders are kept in entry names, while old.zip and ZipExtractor.exe stay out
                // of the archive.
                Assert.Equal(new[] { "app.exe.config", "bin/lib.dll" }, names);
            }
        }

        [Fact]
        public void ExtractCompressAppliesZipsOldestFirstAndSkipsEntriesLeavingTheTarget()
        {
            var source = NewFolder();
            var dest = Path.Combine(source, "app");
            WriteZip(Path.Combine(source, "a_newer.zip"), "version.txt", "2", DateTime.Now);
            // Name order and time order are opposite here, so a 2 in version.txt shows that the
            // zips are applied oldest first, with the newest applied last and winning.
            WriteZip(Path.Combine(source, "b_older.zip"), "version.txt", "1", DateTime.Now.AddDays(-1));
            WriteZip(Path.Combine(source, "c_escape.zip"), "../escaped.txt", "x", DateTime.Now.AddDays(-2));

            UpdateUtils.ExtractCompress(source, dest);

            Assert.Equal("2", File.ReadAllText(Path.Combine(dest, "version.txt")));
            // dest lies inside source, so ../escaped.txt from c_escape.zip would land in source if
            // that entry were extracted.
            Assert.False(File.Exists(Path.Combine(source, "escaped.txt")));
        }
    }
}
