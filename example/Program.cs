/*
 * Prints every .html invoice of the folder given as the first argument into its own PDF. It then
 * merges and zips those PDFs and saves a QR image of a VietQR payment code. The static
 * PrintingInfo settings are filled before the loop because each print call reads them. The PDF
 * folder must be complete before the merge and the zip read it.
 */
using System;
using System.IO;
using System.Linq;
using EInvoiceBatchPrint.DTO;
using EInvoiceBatchPrint.Utils;

namespace EInvoiceBatchPrint.Example
{
    /// <summary>
    /// Prints the invoice HTML files of a folder to PDFs, merges and zips them, and writes the VietQR
    /// payment code of the first invoice as a QR image.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Sorting by path fixes the order, so the first file gets invNo 1, the second gets 2,
            // and so on.
            var htmlFiles = Directory.GetFiles(args[0], "*.html").OrderBy(f => f).ToArray();
            if (Directory.Exists(Constants.TEMP_PDF_FILES_PATH))
            {
                // Clearing the PDFs of an earlier run keeps them out of the merge and the zip.
                Directory.Delete(Constants.TEMP_PDF_FILES_PATH, true);
            }
            PrintingInfo.publishStatus = 1;
            PrintingInfo.taxCode = "0101234567";
            PrintingInfo.pattern = "01GTKT0/001";
            PrintingInfo.paperSize = Constants.PaperSize.A4;

            for (int i = 0; i < htmlFiles.Length; i++)
            {
                var item = new QueueItem { html = File.ReadAllText(htmlFiles[i]), baseUrl = "", invNo = (i + 1).ToString() };
                new Utilities().ConvertHtmlToMemoryWtReturn(item);
            }
            foreach (var pdf in Directory.GetFiles(Constants.TEMP_PDF_FILES_PATH))
            {
                Console.WriteLine("Invoice PDF: " + pdf);
            }

            // The merge chooses the output folder and returns it; the zip, the QR image and the
            // printed paths all use that folder.
            Utilities.MergedPdfFromDirectory(Constants.TEMP_PDF_FILES_PATH, "merged.pdf", out string outputFolder);
            Console.WriteLine("Merged PDF: " + Path.Combine(outputFolder, "merged.pdf"));
            Utilities.CreateZipFileFromDirectory(Constants.TEMP_PDF_FILES_PATH, Path.Combine(outputFolder, "invoices.zip"));
            Console.WriteLine("Zip: " + Path.Combine(outputFolder, "invoices.zip"));

            var dic = QrCodeUtils.CreateDicC78(PrintingInfo.pattern, "AA/22E", PrintingInfo.taxCode, "1", "1650000", "2026-12-14",
                "0011001234567", "CONG TY TNHH MAU", "VCB", "SHOP01", "NV01");
            string paymentCode = VietQRGeneratorImpl.Generate(dic, null);
            Console.WriteLine("Payment code: " + paymentCode);
            File.WriteAllBytes(Path.Combine(outputFolder, "qr.png"), Convert.FromBase64String(QrCodeUtils.GetBase64(paymentCode)));
            Console.WriteLine("QR image: " + Path.Combine(outputFolder, "qr.png"));
        }
    }
}
