/*
 * Schedule kinds for automatic CSV export, valued 0 to 2 in declared order.
 */
namespace CalleLia.Types.AutoCSVExport
{
    public enum AutoCSVExportType
    {
        Daily,
        Weekly,
        Monthly
    }
}
