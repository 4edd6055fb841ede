namespace EInvoiceBatchPrint.DTO.PurchaseInvoice
{
}
