using CdbWebViewer.Services;
using Dapper;
using Microsoft.AspNetCore.Http.HttpResults;

namespace CdbWebViewer.Handlers;

/// <summary>Handles online values API requests.</summary>
public class SelectOnlineValuesHandler
{
    /// <summary>Handles the API request.</summary>
    public static async Task<IResult> HandleAsync(
        int? timeShift,
        int? idUser,
        bool? applyUvFilter,
        ILogger<SelectOnlineValuesHandler> logger,
        ISqlConnectionFactory sqlConnectionFactory,
        CancellationToken cancellationToken
        )
    {
        logger.LogInformation("procSelectOnlineValues called");

        await using var connection = sqlConnectionFactory.Create();

        // The cancellation token is passed to the command so an aborted request also cancels the
        // database call.
        var rows = await connection.QueryAsync<OnlineValueDbRow>(
            new CommandDefinition(
                "dbo.procSelectOnlineValues",
                new {
                    timeShift,
                    idUsr = idUser,
                    applyUVFilter = applyUvFilter
                },
                commandType: System.Data.CommandType.StoredProcedure,
                cancellationToken: cancellationToken
                ));

        // Maps the snake_case database columns to the PascalCase response model; nulls from the
        // database pass through unchanged.
        var response = rows.Select(
            x => new OnlineValueResponse {
                SerialNumber = x.serial_number,
                OrderDevName = x.order_dev_name,
                PhysChanNumber = x.phys_chan_number,
                IdVirtualChannel = x.id_virtual_channel,
                SampleDateTime = x.sample_date_time,
                Value = x.value,
                AnlgValue = x.anlg_value,
                AnlgValueMin = x.anlg_value_min,
                AnlgValueMax = x.anlg_value_max,
                BinValue = x.bin_value,
                IsAlarmOn = x.is_alarm_on,
                Alarm1Lo = x.alarm_1_lo,
                Alarm2Hi = x.alarm_2_hi,
                IsFresh = x.is_fresh,
                FreshnessInSec = x.freshness_in_sec,
                IsWarning = x.is_warning
            });

        return Results.Ok(response);
    }
}

/// <summary>
/// Raw stored procedure result row.
/// </summary>
public sealed class OnlineValueDbRow
{
    /// <summary>Serial number.</summary>
    public int serial_number { get; set; }

    /// <summary>Original device name.</summary>
    public string order_dev_name { get; set; }

    /// <summary>Physical channel number.</summary>
    public int phys_chan_number { get; set; }

    /// <summary>Virtual channel ID.</summary>
    public int id_virtual_channel { get; set; }

    /// <summary>Sample date and time.</summary>
    public DateTime? sample_date_time { get; set; }

    /// <summary>Raw numeric value.</summary>
    public double? value { get; set; }

    /// <summary>Analog value.</summary>
    public double? anlg_value { get; set; }

    /// <summary>Minimum analog value.</summary>
    public double? anlg_value_min { get; set; }

    /// <summary>Maximum analog value.</summary>
    public double? anlg_value_max { get; set; }

    /// <summary>Binary value.</summary>
    public bool? bin_value { get; set; }

    /// <summary>Whether any channel alarm is active.</summary>
    public bool is_alarm_on { get; set; }

    /// <summary>Low alarm flag.</summary>
    public bool alarm_1_lo { get; set; }

    /// <summary>High alarm flag.</summary>
    public bool alarm_2_hi { get; set; }

    /// <summary>Fresh flag.</summary>
    public int is_fresh { get; set; }

    /// <summary>Freshness in seconds.</summary>
    public int? freshness_in_sec { get; set; }
    
    /// <summary>Warning flag.</summary>
    public int is_warning { get; set; }
}

/// <summary>
/// Response model returned to frontend.
/// </summary>
public sealed class OnlineValueResponse
{
    /// <summary>Serial number.</summary>
    public int SerialNumber { get; init; }

    /// <summary>Original device name.</summary>
    public string OrderDevName { get; init; }

    /// <summary>Physical channel number.</summary>
    public int PhysChanNumber { get; init; }

    /// <summary>Virtual channel ID.</summary>
    public int IdVirtualChannel { get; init; }

    /// <summary>Sample date and time.</summary>
    public DateTime? SampleDateTime { get; init; }

    /// <summary>Raw numeric value.</summary>
    public double? Value { get; init; }

    /// <summary>Analog value.</summary>
    public double? AnlgValue { get; init; }

    /// <summary>Minimum analog value.</summary>
    public double? AnlgValueMin { get; init; }

    /// <summary>Maximum analog value.</summary>
    public double? AnlgValueMax { get; init; }

    /// <summary>Binary value.</summary>
    public bool? BinValue { get; init; }

    /// <summary>Whether any channel alarm is active.</summary>
    public bool IsAlarmOn { get; init; }

    /// <summary>Low alarm flag.</summary>
    public bool Alarm1Lo { get; init; }

    /// <summary>High alarm flag.</summary>
    public bool Alarm2Hi { get; init; }

    /// <summary>Fresh flag.</summary>
    public int IsFresh { get; init; }

    /// <summary>Freshness in seconds.</summary>
    public int? FreshnessInSec { get; init; }

    /// <summary>Warning flag.</summary>
    public int IsWarning { get; init; }
}
