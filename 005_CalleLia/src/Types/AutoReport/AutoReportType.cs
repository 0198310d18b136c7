/*
 * Byte-sized schedule kinds for automatic reports, with Daily as 0.
 */
namespace CalleLia.Types.AutoReport {
	public enum AutoReportType : byte {
		Daily,
		Weekly,
		Monthly
	}
}
