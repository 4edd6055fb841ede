/*
 * Maps the VietQR JSON reply; callers treat Code "00" as success.
 */
namespace EInvoiceBatchPrint.Utils
{
    public class VietQRResponse
    {
        public string Code { get; set; }
        public string Desc { get; set; }
        public VietQRData Data { get; set; }
    }
}
