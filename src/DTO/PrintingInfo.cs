namespace EInvoiceBatchPrint.DTO
{
    /// <summary>
    /// Settings of the current print run, shared by every invoice that Utilities prints.
    /// </summary>
    public class PrintingInfo
    {
        public static int publishStatus { get; set; }
        public static string taxCode { get; set; }
        public static string pattern { get; set; }
        public static Constants.PaperSize paperSize { get; set; }
        public static bool paperLandscape { get; set; }
        public static int tabSelected { get; set; }
    }
}
