namespace EInvoiceBatchPrint.Utils
{
    /// <summary>
    /// One bank of the VietQR bank list; Bin is the acquirer id that the generate call takes.
    /// </summary>
    public class BankInfo
    {
        public string Code { get; set; }
        public string Bin { get; set; }
    }
}
