using System.IO;

namespace EInvoiceBatchPrint.Utils
{
    public class FileUtil
    {
        /// <summary>
        /// Writes the PDF bytes to path, creating its folder first and replacing an older file.
        /// </summary>
        public static void CreatePDFFile(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
    }
}
