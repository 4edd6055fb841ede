/*
 * Unpacks every zip archive in a folder into that folder or a chosen destination, and packs a
 * folder's files into All.zip inside it. Extraction handles archives oldest first and overwrites
 * existing files, so the newest archive wins any name clash. Compress relies on
 * GetRelativePathAfterRootDir to turn absolute file paths into entry names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace EInvoiceBatchPrint.Utils
{
    public class UpdateUtils
    {
        public static void ExtractCompress(string sourceFolder, string destFolder = "")
        {
            var dir = new DirectoryInfo(sourceFolder);
            // Only zip files at the folder's top level are read.
            var files = dir.GetFiles("*.zip").OrderBy(x => x.LastWriteTime).ToArray();
            foreach (var file in files)
            {
                using (var zipToOpen = System.IO.Compression.ZipFile.Open(file.FullName, ZipArchiveMode.Read))
                {
                    var baseFolder = string.IsNullOrEmpty(destFolder) ? sourceFolder : destFolder;
                    var basePath = Path.GetFullPath(baseFolder);
                    // The trailing separator stops a sibling such as C:\app2 from passing the
                    // prefix test for C:\app.
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }
                    foreach (var entry in zipToOpen.Entries)
                    {
                        var path = baseFolder + "/" + entry.FullName;

                        // An entry whose resolved full path lies outside the base folder, for
                        // example "../x.dll", is skipped rather than written.
                        if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        var dirName = Path.GetDirectoryName(path);
                        if (dirName != null && !Directory.Exists(dirName))
                        {
                            Directory.CreateDirectory(dirName);
                        }
                        // Directory entries have an empty Name; for them only the folder is
                        // created above.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            entry.ExtractToFile(path, true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds the first case-insensitive occurrence of rootDir anywhere in fullPath and returns
        /// what follows, or null when absent; rootDir C:\app and C:\app\bin\x.dll give \bin\x.dll.
        /// </summary>
        private static string GetRelativePathAfterRootDir(string rootDir, string fullPath)
        {
            const StringComparison pathComp = StringComparison.OrdinalIgnoreCase;
            
            //  Get the index of the root directory
            var index = fullPath.IndexOf(rootDir, pathComp);

            //  Return the part of the path after the root directory
            return index == -1 ? null : fullPath.Substring(index + rootDir.Length);
        }

        public static void Compress(string folder)
        {
            var zipFile = Path.Combine(folder, "All.zip");
            // Any earlier All.zip is removed first; the .zip filter below also keeps the archive
            // being written from adding itself.
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            using (var zip = new FileStream(zipFile, FileMode.Create))
            {
                using (var zipArchive = new ZipArchive(zip, ZipArchiveMode.Create))
                {
                    var files = new DirectoryInfo(folder)
                        .GetFiles("*.*", SearchOption.AllDirectories)
                        .Where(x => !x.Name.EndsWith(".zip") && !x.Name.Contains("ZipExtractor"));
                    foreach (var f in files)
                    {
                        var s = GetRelativePathAfterRootDir(folder, f.FullName);
                        // Entry names keep backslash separators once the leading one is trimmed,
                        // e.g. bin\x.dll.
                        zipArchive.CreateEntryFromFile(f.FullName, s.TrimStart('\\'), CompressionLevel.Optimal);
                    }
                }
            }
        }

        public static string GetExtractPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
    }
}
