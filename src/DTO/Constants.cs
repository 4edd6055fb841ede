using System;

namespace EInvoiceBatchPrint.DTO
{
    public class Constants
    {
        /// <summary>
        /// Serial number of the HTML to PDF renderer; a placeholder, to be replaced by the licensee's
        /// own.
        /// </summary>
        public const string HiQ_KEY = "YOUR_HIQPDF_SERIAL_NUMBER";

        /// <summary>
        /// Folder that receives the PDF of each printed invoice, beside the running program.
        /// </summary>
        public static readonly string TEMP_PDF_FILES_PATH = AppDomain.CurrentDomain.BaseDirectory + "TEMP_PDF_FILES";

        public enum PaperSize
        {
            A4,
            A5,
        }
    }
}
