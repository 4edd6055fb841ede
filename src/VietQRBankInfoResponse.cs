using System.Collections.Generic;

namespace EInvoiceBatchPrint.Utils
{
    /// <summary>
    /// Response envelope from the VietQR banks call; Code "00" means success.
    /// </summary>
    public class VietQRBankInfoResponse
    {
        public string Code { get; set; }
        public string Desc { get; set; }
        public List<BankInfo> Data { get; set; }
    }
}
