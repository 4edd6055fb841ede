namespace EInvoiceBatchPrint.DTO
{
    /// <summary>
    /// One invoice waiting to be printed: its HTML, the base URL for its resources and the values
    /// that name its PDF.
    /// </summary>
    public class QueueItem
    {
        public string html { get; set; }
        public string baseUrl { get; set; }
        public string invNo { get; set; }
        public string invId { get; set; }
        public string fileName { get; set; }
    }
}
