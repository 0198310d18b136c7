/*
 * Unit tests of helpers that need no database: the MS aggregation table-name builders, the
 * day-flag converters for automatic reports and CSV exports, the time-window types,
 * DapperCommandDebug.Dump, the error view models and the Pt1000 probe range check. Each test
 * builds its inputs inline and asserts exact outputs, so the expected strings and numbers document
 * the formats these helpers produce.
 */
using CalleLia;
using CalleLia.Helpers;
using CalleLia.SqlDiagnostics;
using CalleLia.TableNames.Aggregations;
using CalleLia.Types.AutoCSVExport;
using CalleLia.Types.AutoReport;
using Dapper;

namespace CalleLia.Tests;

public class CalleLiaTypesTests
{
    [Fact]
    public void TableNameBuildersNameEveryIntervalAndIdent()
    {
        var agg = new TableNames.Aggregations.MS.MSAggregationTableNamesBuilder().Build();
        // Only the one-hour and one-day intervals exist. Each maps to names keyed by a number
        // written after DT, e.g. key 2 of the hour gives MSReportAggregations1HDT2. Key 3 exists
        // among three entries, so the keys are not zero-based list positions.
        Assert.Equal(new[] { TimeSpan.FromHours(1), TimeSpan.FromDays(1) }, agg.Keys.OrderBy(k => k));
        Assert.Equal("MSReportAggregations1HDT2", agg[TimeSpan.FromHours(1)][2]);
        Assert.Equal("MSReportAggregations1DDT3", agg[TimeSpan.FromDays(1)][3]);
        Assert.Equal(3, agg[TimeSpan.FromDays(1)].Count);

        var state = new TableNames.Aggregations.MS.MSPrecompStateTableNamesBuilder().Build();
        // The precomputed-state names follow the same pattern without the trailing number.
        Assert.Equal("MSReportPrecompState1HDT", state[TimeSpan.FromHours(1)]);
        Assert.Equal("MSReportPrecompState1DDT", state[TimeSpan.FromDays(1)]);
    }

    [Fact]
    public void ReportDaysConvertWithTheOverflowRule()
    {
        var friToMon = new List<DayOfWeek> { DayOfWeek.Friday, DayOfWeek.Monday };
        var days = AutoReportDaysConverter.FromList(friToMon);
        // Friday listed before Monday makes the weekly range wrap past the end of the week, so
        // Overflow is added. The Monday-then-Friday list below gets no Overflow, and ToList
        // restores the original order from the flag.
        Assert.Equal(AutoReportDays.Friday | AutoReportDays.Monday | AutoReportDays.Overflow, days);
        Assert.Equal(friToMon, AutoReportDaysConverter.ToList(days, AutoReportType.Weekly));
        Assert.Equal(AutoReportDays.Monday | AutoReportDays.Friday,
            AutoReportDaysConverter.FromList(new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }));
        // A null list gives Default, and a day value outside the DayOfWeek range fails with
        // IndexOutOfRangeException rather than an argument exception.
        Assert.Equal(AutoReportDays.Default, AutoReportDaysConverter.FromList(null));
        Assert.Throws<IndexOutOfRangeException>(() => AutoReportDaysConverter.FromList(new List<DayOfWeek> { (DayOfWeek)9 }));

        // A weekly type keeps two days: one day is doubled, three are cut to the first two.
        Assert.Equal(new[] { DayOfWeek.Tuesday, DayOfWeek.Tuesday }, AutoReportDaysConverter.ToList(AutoReportDays.Tuesday, AutoReportType.Weekly));
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday },
            AutoReportDaysConverter.ToList(AutoReportDays.Monday | AutoReportDays.Wednesday | AutoReportDays.Friday, AutoReportType.Weekly));
        // Daily keeps every set day, so three flags give three days instead of being cut to two.
        Assert.Equal(3, AutoReportDaysConverter.ToList(AutoReportDays.Monday | AutoReportDays.Wednesday | AutoReportDays.Friday, AutoReportType.Daily).Count);
        // Overflow alone names no day, so the list is empty.
        Assert.Empty(AutoReportDaysConverter.ToList(AutoReportDays.Overflow, AutoReportType.Weekly));

        // With Friday, Monday and Overflow, the range runs Friday to Monday across the week end:
        // Sunday lies inside it and Wednesday does not.
        Assert.True(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Sunday, days, AutoReportType.Weekly));
        Assert.False(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Wednesday, days, AutoReportType.Weekly));
        // Without Overflow, Monday plus Friday is the plain range Monday to Friday, which contains
        // Wednesday for a weekly type. A daily type counts only the set days, so Wednesday is out.
        Assert.True(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Wednesday, AutoReportDays.Monday | AutoReportDays.Friday, AutoReportType.Weekly));
        Assert.False(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Wednesday, AutoReportDays.Monday | AutoReportDays.Friday, AutoReportType.Daily));
        // For a monthly type Wednesday counts although only Monday is set, while Monday itself is
        // refused under Default.
        Assert.True(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Wednesday, AutoReportDays.Monday, AutoReportType.Monthly));
        Assert.False(AutoReportDaysConverter.IsDayInDayReport(DayOfWeek.Monday, AutoReportDays.Default, AutoReportType.Monthly));

        // The result is the other end of the two-day range: from Friday in the wrapped
        // Friday-Monday set it is Monday, from Monday with Friday and Sunday it is Sunday, and
        // with Default it throws ArgumentException.
        Assert.Equal(DayOfWeek.Monday, AutoReportDaysConverter.GetLastDayOfWeekInReport(DayOfWeek.Friday, days));
        Assert.Equal(DayOfWeek.Sunday, AutoReportDaysConverter.GetLastDayOfWeekInReport(DayOfWeek.Monday, AutoReportDays.Friday | AutoReportDays.Sunday));
        Assert.Throws<ArgumentException>(() => AutoReportDaysConverter.GetLastDayOfWeekInReport(DayOfWeek.Monday, AutoReportDays.Default));

        // The CSV converter keeps the same rule. Sunday is DayOfWeek 0, so Saturday then Sunday
        // crosses the week end and sets Overflow.
        var csv = AutoCSVExportDaysConverter.FromList(new List<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday });
        Assert.Equal(AutoCSVExportDays.Saturday | AutoCSVExportDays.Sunday | AutoCSVExportDays.Overflow, csv);
        Assert.Equal(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }, AutoCSVExportDaysConverter.ToList(csv, AutoCSVExportType.Weekly));
    }

    [Fact]
    public void TimeWindowsAreClampedAndJudgedRaw()
    {
        // With the all-day flag the given 5 to 6 hour window is ignored: Adjusted spans zero to
        // AutoReportTime.Max and the times are valid.
        var allDay = new AutoReportTimes(true, TimeSpan.FromHours(5), TimeSpan.FromHours(6));
        Assert.True(allDay.IsValid);
        Assert.Equal(TimeSpan.Zero, allDay.From.Adjusted);
        Assert.Equal(AutoReportTime.Max, allDay.Till.Adjusted);

        // The tick overload takes raw values. Minus one hour and 25 hours are clamped for
        // Adjusted, but Ticks keeps 25 hours, and IsValid judges the raw values, so it is false.
        var outOfDay = new AutoReportTimes(false, TimeSpan.FromHours(-1).Ticks, TimeSpan.FromHours(25).Ticks);
        Assert.False(outOfDay.IsValid);
        Assert.Equal(TimeSpan.Zero, outOfDay.From.Adjusted);
        Assert.Equal(AutoReportTime.Max, outOfDay.Till.Adjusted);
        Assert.Equal(TimeSpan.FromHours(25).Ticks, outOfDay.Till.Ticks);

        // For CSV times, a From of 30 hours clamps to Max and a Till of minus two hours clamps to
        // zero, so Adjusted alone would hide the invalid input.
        var csv = new AutoCSVExportTimes(false, TimeSpan.FromHours(30), TimeSpan.FromHours(-2));
        Assert.False(csv.IsValid);
        Assert.Equal(AutoCSVExportTime.Max, csv.From.Adjusted);
        Assert.Equal(TimeSpan.Zero, csv.Till.Adjusted);
        Assert.True(new AutoCSVExportTimes(false, TimeSpan.FromHours(8), TimeSpan.FromHours(9)).IsValid);
    }

    [Fact]
    public void DumpRendersDeclaresSqlAndParameterDetails()
    {
        var p = new DynamicParameters();
        p.Add("@KeyIdent", "it's");
        p.Add("Count", null);
        p.Add("Dt", new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));
        var text = DapperCommandDebug.Dump(new CommandDefinition("SELECT 1", p));

        // Each parameter becomes a DECLARE with a SQL type taken from its value. The
        // four-character string gives nvarchar(4) with its quote doubled, and names given without
        // @ gain one while @KeyIdent keeps a single @.
        Assert.Contains("DECLARE @KeyIdent nvarchar(4) = N'it''s';", text);
        // DateTime maps to datetime2(7), written in ISO form with seven fractional digits.
        Assert.Contains("DECLARE @Dt datetime2(7) = '2024-05-06T07:08:09.0000000';", text);
        Assert.Contains("---------- SQL ---------------------" + Environment.NewLine + "SELECT 1", text);
        // The detail section adds CLR type, Kind and Ticks for dates, and a null value prints as
        // NULL.
        Assert.Contains("@Dt: CLR=System.DateTime, Value=2024-05-06 07:08:09.0000000, Kind=Utc, Ticks=", text);
        Assert.Contains("@Count: NULL", text);

        // An anonymous object works as well: a null int? still declares int, true becomes bit 1,
        // and the enum is written as its number, 4 for MS.
        var anon = DapperCommandDebug.Dump(new CommandDefinition("x", new { Id = (int?)null, On = true, Serie = Enums.DeviceSerieEnum.MS }));
        Assert.Contains("DECLARE @Id int = NULL;", anon);
        Assert.Contains("DECLARE @On bit = 1;", anon);
        Assert.Contains("DECLARE @Serie int = 4;", anon);
    }

    [Fact]
    public void ErrorPayloadsFallBackToTheCodesText()
    {
        // UserMessage falls back to the code's text both when unset and when set to empty, and
        // InnerMessage defaults to the code's name.
        var detail = new ErrorDetailVM(ErrorCodeEnum.DEV_NOT_FOUND);
        Assert.Equal("Device not found.", detail.UserMessage);
        Assert.Equal("DEV_NOT_FOUND", detail.InnerMessage);
        detail.UserMessage = "";
        Assert.Equal("Device not found.", detail.UserMessage);

        // The null user message falls back to the code's text, the given inner message is kept and
        // Notify is true.
        var response = new ResponseErrorVM(ErrorCodeEnum.INVALID_DATA, null, "inner");
        Assert.True(response.ErrorDetail.Notify);
        Assert.Equal("Invalid data.", response.ErrorDetail.UserMessage);
        Assert.Equal("ErrorDetail: Notify: True,\r\nErrorCode: INVALID_DATA,\r\nUserMessage: Invalid data.,\r\nInnerMessage: inner", response.ToString());
        Assert.Equal("ErrorDetail: null", new ResponseErrorVM().ToString());
        // A cast number with a defined name gives that name, and an undefined one such as 99 gives
        // its digits as UserMessage.
        Assert.Equal("NOT_SUPPORTED_FOR_DEVICE_SERIE", new ErrorDetailVM((ErrorCodeEnum)17).InnerMessage);
        Assert.Equal("99", new ErrorDetailVM((ErrorCodeEnum)99).UserMessage);
    }

    [Fact]
    public void Pt1000ProbeConfigChecksRangeAndEncodes()
    {
        // With koef 2 and one decimal place, 50.04 passes and 50.06 fails against max 50, as if
        // the value were rounded to one decimal first. 12.3 times 2 is 24.6, encoded as 25.
        var cfg = (koef: 2, min: 0.0, max: 50.0, decPlaces: 1);
        Assert.True(LoraSensorConstsHelper.ExtPt1000ProbeCfg.CheckRange(cfg, 50.04));
        Assert.False(LoraSensorConstsHelper.ExtPt1000ProbeCfg.CheckRange(cfg, 50.06));
        Assert.Equal(25, LoraSensorConstsHelper.ExtPt1000ProbeCfg.ToByte(cfg, 12.3));
        // An out-of-range value returns the given fallback byte instead of throwing. Without a
        // fallback it throws, and the message names the config and the value.
        Assert.Equal(0xFF, LoraSensorConstsHelper.ExtPt1000ProbeCfg.ToByte(cfg, -1, 0xFF));
        var ex = Assert.Throws<ArgumentOutOfRangeException>(() => LoraSensorConstsHelper.ExtPt1000ProbeCfg.ToByte(cfg, 60));
        Assert.Contains("cfg (koef:2 min:0 max:50 decPlaces:1), value: 60", ex.Message);
    }
}
