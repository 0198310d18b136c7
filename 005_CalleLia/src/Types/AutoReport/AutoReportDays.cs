/*
 * Uses the same byte weekday layout as AutoCSVExportDays and combines with bitwise OR, e.g. Monday
 * | Friday is 0b00100010.
 */
namespace CalleLia.Types.AutoReport {
	using System;

	[Flags]
	public enum AutoReportDays : byte {
		Default = 0b0000000,

		Sunday = 0b00000001,
		Monday = 0b00000010,
		Tuesday = 0b00000100,
		Wednesday = 0b00001000,
		Thursday = 0b00010000,
		Friday = 0b00100000,
		Saturday = 0b01000000,

		Overflow = 0b10000000
	}
}
