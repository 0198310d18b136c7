/*
 * Returns the device virtual-channel list as JSON by calling a stored procedure with all five
 * parameters set to null. Dapper maps each result row onto DevicesVirtChan by column name.
 */
using CdbWebViewer.Services;
using Dapper;
using System.Data;

namespace CdbWebViewer.Handlers;

public class DevicesVirtChanHandler
{
    public static async Task<IResult> HandleAsync(
        ILogger<DevicesVirtChanHandler> logger,
        ISqlConnectionFactory sqlConnectionFactory)
    {
        logger.LogInformation("procSelectDevicesVirtChans called");

        await using var conn = sqlConnectionFactory.Create();

        // The property names of the anonymous object become the procedure's parameter names. The
        // casts are required because an anonymous-type property cannot be initialized with an
        // untyped null.
        var list = await conn.QueryAsync<DevicesVirtChan>(
            "dbo.procSelectDevicesVirtChans",
            new {
                p_id_dev = (int?) null,
                p_is_only_phys_chans = (bool?) null,
                p_id_vc_ms_pars = (int?) null,
                p_conn_type_enum = (int?) null,
                p_only_enabled = (bool?) null
            },
            commandType: CommandType.StoredProcedure);

        return Results.Json(list);
    }
}

/// <summary>
/// Property names match the procedure's result columns for Dapper's by-name mapping. Results.Json's
/// default camelCase policy leaves names that already start lowercase unchanged, so the JSON keys
/// stay snake_case.
/// </summary>
public sealed class DevicesVirtChan
{
    public int serial_number { get; init; }
    public int id_virtual_channel { get; init; }
    public byte id_dev_type { get; init; }
    public byte id_data_type { get; init; }

    public string dev_name { get; init; }
    public string? user_dev_name { get; init; }
    public string order_dev_name { get; init; }
    public string? user_dev_desc { get; init; }
    public string dev_type_desc { get; init; }

    public string chan_name { get; init; }
    public string? data_unit { get; init; }
    public string user_chan_name { get; init; }
    public string? sms_dev_chan_name { get; init; }
    public string? user_chan_desc { get; init; }
    public int phys_chan_number { get; init; }
    public string chan_type_desc { get; init; }
    public byte decimal_places { get; init; }
    public string? bin_desc_0 { get; init; }
    public string? bin_desc_1 { get; init; }

    /// <summary>
    /// This is an int, not a bool, so the JSON carries a number here.
    /// </summary>
    public int is_online { get; init; }
    public int? bind_online_to_rec { get; init; }

    public int? id_vc_ms_pars { get; init; }
    public int? sample_rate_in_sec { get; init; }
    public bool? fresh_use_koef { get; init; }
    public double? fresh_koef { get; init; }
    public int? fresh_delay_in_sec { get; init; }
    public string? last_sample_from_ip { get; init; }
    public bool? is_average_value { get; init; }
    public bool? is_buffered_mode { get; init; }
    public int? buffered_mode_max_msg_cnt { get; init; }
}
