/*
 * Declares an empty parameterless constructor for the partial PurchaseInvHelper class.
 */
using EInvoiceBatchPrint.DTO.PurchaseInvoice;
using System.Web.Script.Serialization;

namespace EInvoiceBatchPrint.Utils
{
    public partial class PurchaseInvHelper
    {
        public PurchaseInvHelper()
        {
        }
    }
}
