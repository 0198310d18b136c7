/*
 * Weekday bit flags in one byte, from Sunday in the lowest bit to Saturday; zero means no day, and
 * the top bit is Overflow.
 */
namespace CalleLia.Types.AutoCSVExport
{
    using System;

    [Flags]
    public enum AutoCSVExportDays : byte
    {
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
