/*
 * Holds a VietQR generate reply's payload, including the QrCode text.
 */
namespace EInvoiceBatchPrint.Utils
{
    public class VietQRData
    {
        public object QrDataURL { get; set; }
        public string QrCode { get; set; }
    }
}
