namespace EInvoiceBatchPrint.DTO
{
    /// <summary>
    /// Tabs of the printing screen; PrintingInfo.tabSelected holds one of these, and 0 is none.
    /// </summary>
    public class TabDefinition
    {
        public const int Tab_PurchaseInv = 1;
    }
}
