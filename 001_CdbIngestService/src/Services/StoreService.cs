/*
 * Each public Insert method maps one decoded message into private Sample and Channel records and
 * passes them to StoreAsync. StoreAsync opens its own connection and transaction. For each sample
 * it finds or adds the device by serial number. For each channel it then finds or adds a record
 * channel and an online channel bound to it, appends the sample row and moves the online value
 * forward. Verifier messages are stamped with their arrival time. InsertDbLogAsync writes a log
 * row outside any transaction.
 */
using System.Data;
using System.Globalization;
using System.Text.Json.Serialization;
using CdbIngestService.Database;
using DataProcCommon.Model.Message;
using EvdaBex.Model.Message;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using WebSensorParser.Verifiers;

namespace CdbIngestService.Services;

public sealed class StoreServiceOptions
{
    /// <summary>
    /// Kept out of JSON serialization of these options, so the connection string is not written out
    /// with them.
    /// </summary>
    [JsonIgnore]
    public string DbConStr { get; set; } = string.Empty;
}

/// <summary>
/// Writes samples to the database: the device (created on its first sample), a record and an
/// online virtual channel per physical channel, each sample's values and alarm states, and the
/// device's latest (online) values. One payload is written in one transaction.
/// </summary>
public sealed class StoreService(IOptions<StoreServiceOptions> options)
{
    /// <summary>Device types as the DevTypes table numbers them.</summary>
    private const byte DEV_TYPE_WEBSENSOR = 1, DEV_TYPE_WIFISENSOR = 2, DEV_TYPE_WEBSENSOR2 = 3, DEV_TYPE_ULOGGER = 4;

    /// <summary>
    /// Value with a null Error is a measured analog value, Error a failed measurement, and State a
    /// binary reading. DecimalPlaces stays 1 except for WebSensor2 channels, which set their own
    /// value (0 for binary ones); BinDesc0 and BinDesc1 come only from binary WebSensor2 channels.
    /// </summary>
    private sealed record Channel(int Nr, string Quantity, string? Unit, double? Value, int? Error, bool? State,
        bool Alarm1, bool Alarm2, byte DecimalPlaces = 1, string? BinDesc0 = null, string? BinDesc1 = null);

    /// <summary>
    /// DevType and OrderDevName fill a new device row. A non-null DevName also renames an existing
    /// device. TimeUtc becomes sample_utc in every row written for the sample.
    /// </summary>
    private sealed record Sample(int SerialNumber, byte DevType, string OrderDevName, string? DevName, DateTime TimeUtc, List<Channel> Channels);

    /// <summary>
    /// Every verifier overload ends here, so all of them are stored as device type 1, with
    /// DeviceName as the order name, no device name, and the arrival time as the sample time. A
    /// null verifier throws ArgumentNullException before any database work.
    /// </summary>
    private static Sample FromVerifier(SoapVerifier? v, DateTime arrivalUtcDt)
    {
        ArgumentNullException.ThrowIfNull(v);
        return new Sample(v.SerialNumber, DEV_TYPE_WEBSENSOR, v.DeviceName, null, arrivalUtcDt,
            v.Channels.Select(c => new Channel(c.Number, c.Quantity, c.Unit, c.Value, c.Error, c.State, c.Alarm1, c.Alarm2)).ToList());
    }

    /// <summary>
    /// ValueError becomes the error code and State stays null, so new WiFi sensor and U-Logger
    /// channels get data type 1.
    /// </summary>
    private static List<Channel> FromSensorChannels(List<SensorChannel> channels) =>
        channels.Select(c => new Channel(c.Nr, c.Quant, c.Unit, c.Value, c.ValueError, null, c.Alarm1, c.Alarm2)).ToList();

    /// <summary>
    /// NumberStyles.None accepts digits only. "000123" gives 123, while " 123", "+123" or "-5"
    /// throw FormatException and "3000000000" throws OverflowException, all before a connection
    /// opens.
    /// </summary>
    private static int SerialNumber(string sn) => int.Parse(sn, NumberStyles.None, CultureInfo.InvariantCulture);

    public Task InsertTxHxCompleteSampleAsync(HxxxxVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertTxxxxCompleteSampleAsync(TxxxxVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertHxxxxCO2CompleteSampleAsync(HxxxxCO2Verifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertTxxxxCO2CompleteSampleAsync(TxxxxCO2Verifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertP85xxCompleteSampleAsync(P85xxVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertP8xxxTRhCompleteSampleAsync(P8xxxVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertMsxSampleAsync(MSxVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertP2520SampleAsync(P2520Verifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task Insert3rdPtyDevSampleAsync(_3rdPtyDevVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertP8xxxBinInSampleAsync(P8xxxBinInVerifier? v, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([FromVerifier(v, arrivalUtcDt)], arrivalUtcDt, srcName, remoteIp, ct);

    /// <summary>
    /// Uses the device's own sample time when present; ToUniversalTime treats a time of unspecified
    /// kind as local. A non-null Desc renames an existing device.
    /// </summary>
    public Task InsertWifiSensorSampleAsync(WifiSensorMessage msg, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync([new Sample(SerialNumber(msg.Sn), DEV_TYPE_WIFISENSOR, "WiFi sensor", msg.Desc,
            msg.TimeDeviceSample?.ToUniversalTime() ?? arrivalUtcDt, FromSensorChannels(msg.Channels))], arrivalUtcDt, srcName, remoteIp, ct);

    public Task InsertWebSensor2SampleAsync(WebSensor2Message msg, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
    {
        // ToList runs here, so an unknown channel type throws before any database work. An analog
        // channel marked incorrect stores only its ValueError; a correct one stores its value and
        // no error.
        var channels = msg.Channels.Select(c => c switch
        {
            WebSensor2AnalogChannel a => new Channel(a.Nr, a.Quant, a.Unit, a.IsValueCorrect ? a.Value : null,
                a.IsValueCorrect ? null : a.ValueError, null, a.Alarm1, a.Alarm2, (byte)a.Dec),
            WebSensor2BinaryChannel b => new Channel(b.Nr, b.Quant, null, null, null, b.State, b.Alarm1, b.Alarm2, 0, b.BinDescs0, b.BinDescs1),
            _ => throw new InvalidDataException($"Unknown WebSensor2 channel {c.GetType().Name}.")
        }).ToList();
        var time = msg.TimeDeviceIsValid ? msg.TimeDeviceSample.ToUniversalTime() : arrivalUtcDt;
        return StoreAsync([new Sample(SerialNumber(msg.Sn), DEV_TYPE_WEBSENSOR2, "WebSensor2", msg.Desc, time, channels)], arrivalUtcDt, srcName, remoteIp, ct);
    }

    /// <summary>
    /// All logged samples of one payload share one transaction. Each keeps its own time and serial
    /// number, so one payload may touch several devices. A bad Sn anywhere aborts the payload
    /// before StoreAsync runs.
    /// </summary>
    public Task InsertULoggerSampleAsync(List<ULoggerDataSample> samples, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
        => StoreAsync(samples.Select(s => new Sample(SerialNumber(s.Sn), DEV_TYPE_ULOGGER, "U-Logger", null, s.Time.ToUniversalTime(),
            FromSensorChannels(s.Channels))).ToList(), arrivalUtcDt, srcName, remoteIp, ct);

    /// <summary>
    /// Writes one row on its own connection, stamped with the current UTC time; level and type are
    /// stored as their byte values.
    /// </summary>
    public async Task InsertDbLogAsync(string message, DbEventLogLevel level, DbEventLogType type, CancellationToken ct)
    {
        await using var cn = new SqlConnection(options.Value.DbConStr);
        await cn.OpenAsync(ct);
        await using var cmd = Command(cn, null,
            "INSERT INTO dbo.DbEventLog (event_utc, event_level, event_type, message) VALUES (@utc, @level, @type, @message)",
            ("@utc", DateTime.UtcNow), ("@level", (byte)level), ("@type", (byte)type), ("@message", message));
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// If any command throws, CommitAsync is never reached, and disposing the uncommitted
    /// transaction rolls back every row of the payload, including devices and channels created
    /// along the way.
    /// </summary>
    private async Task StoreAsync(List<Sample> samples, DateTime arrivalUtcDt, string srcName, string? remoteIp, CancellationToken ct)
    {
        await using var cn = new SqlConnection(options.Value.DbConStr);
        await cn.OpenAsync(ct);
        await using var tx = (SqlTransaction)await cn.BeginTransactionAsync(ct);
        foreach (var sample in samples)
        {
            int idDev = await DeviceIdAsync(cn, tx, sample, remoteIp, ct);
            foreach (var ch in sample.Channels)
            {
                // The record channel is resolved first because its id is bound to the online
                // channel when that one is created.
                int recordVc = await VirtualChannelAsync(cn, tx, idDev, ch, isOnline: false, null, ct);
                int onlineVc = await VirtualChannelAsync(cn, tx, idDev, ch, isOnline: true, recordVc, ct);

                await using (var insert = Command(cn, tx,
                    "INSERT INTO dbo.Samples (id_virtual_channel, sample_utc, value, error_code, bin_value, alarm_1, alarm_2, arrival_utc, source) " +
                    "VALUES (@vc, @utc, @value, @error, @bin, @a1, @a2, @arrival, @source)",
                    ("@vc", recordVc), ("@utc", sample.TimeUtc), ("@value", ch.Value), ("@error", ch.Error), ("@bin", ch.State),
                    ("@a1", ch.Alarm1), ("@a2", ch.Alarm2), ("@arrival", arrivalUtcDt), ("@source", srcName)))
                    await insert.ExecuteNonQueryAsync(ct);

                // The online value is the newest sample; an older one arriving late leaves it.
                await using var update = Command(cn, tx,
                    "UPDATE dbo.OnlineValues SET sample_utc = @utc, value = @value, error_code = @error, bin_value = @bin, alarm_1 = @a1, alarm_2 = @a2 " +
                    "WHERE id_virtual_channel = @vc AND sample_utc <= @utc",
                    ("@vc", onlineVc), ("@utc", sample.TimeUtc), ("@value", ch.Value), ("@error", ch.Error), ("@bin", ch.State),
                    ("@a1", ch.Alarm1), ("@a2", ch.Alarm2));
                // Zero rows means either no online row exists yet or a newer one is already
                // stored; the conditional insert adds a row only in the first case. Example: with
                // an online row at 10:05, a late sample at 10:00 neither updates nor inserts. A
                // sample with an equal time overwrites.
                if (await update.ExecuteNonQueryAsync(ct) == 0)
                {
                    await using var insertOnline = Command(cn, tx,
                        "IF NOT EXISTS (SELECT 1 FROM dbo.OnlineValues WHERE id_virtual_channel = @vc) " +
                        "INSERT INTO dbo.OnlineValues (id_virtual_channel, sample_utc, value, error_code, bin_value, alarm_1, alarm_2) " +
                        "VALUES (@vc, @utc, @value, @error, @bin, @a1, @a2)",
                        ("@vc", onlineVc), ("@utc", sample.TimeUtc), ("@value", ch.Value), ("@error", ch.Error), ("@bin", ch.State),
                        ("@a1", ch.Alarm1), ("@a2", ch.Alarm2));
                    await insertOnline.ExecuteNonQueryAsync(ct);
                }
            }
        }
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// Devices are matched by serial number alone, whatever their type. For a known device, ISNULL
    /// keeps the stored name when DevName is null, but the source IP is always overwritten, with
    /// NULL when it is null. A new device takes OrderDevName as its name when DevName is null.
    /// </summary>
    private static async Task<int> DeviceIdAsync(SqlConnection cn, SqlTransaction tx, Sample s, string? remoteIp, CancellationToken ct)
    {
        await using var find = Command(cn, tx, "SELECT id_dev FROM dbo.Devices WHERE serial_number = @sn", ("@sn", s.SerialNumber));
        if (await find.ExecuteScalarAsync(ct) is int id)
        {
            await using var update = Command(cn, tx,
                "UPDATE dbo.Devices SET dev_name = ISNULL(@name, dev_name), last_sample_from_ip = @ip WHERE id_dev = @id",
                ("@id", id), ("@name", s.DevName), ("@ip", remoteIp));
            await update.ExecuteNonQueryAsync(ct);
            return id;
        }
        await using var insert = Command(cn, tx,
            "INSERT INTO dbo.Devices (serial_number, id_dev_type, order_dev_name, dev_name, last_sample_from_ip) VALUES (@sn, @type, @order, @name, @ip); " +
            "SELECT CAST(SCOPE_IDENTITY() AS int)",
            ("@sn", s.SerialNumber), ("@type", s.DevType), ("@order", s.OrderDevName), ("@name", s.DevName ?? s.OrderDevName), ("@ip", remoteIp));
        return Convert.ToInt32(await insert.ExecuteScalarAsync(ct), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Channels are keyed by device, physical channel number and online flag. An existing channel
    /// is returned unchanged, so later name, unit or decimal changes are not written. A new channel
    /// gets data type 2 when it carries a State, else 1. bind_online_to_rec holds the record
    /// channel's id for an online channel, or NULL for a record channel.
    /// </summary>
    private static async Task<int> VirtualChannelAsync(SqlConnection cn, SqlTransaction tx, int idDev, Channel ch, bool isOnline, int? bindToRecord, CancellationToken ct)
    {
        await using var find = Command(cn, tx,
            "SELECT id_virtual_channel FROM dbo.VirtualChannels WHERE id_dev = @dev AND phys_chan_number = @nr AND is_online = @online",
            ("@dev", idDev), ("@nr", ch.Nr), ("@online", isOnline));
        if (await find.ExecuteScalarAsync(ct) is int id)
            return id;
        await using var insert = Command(cn, tx,
            "INSERT INTO dbo.VirtualChannels (id_dev, phys_chan_number, is_online, bind_online_to_rec, id_data_type, chan_name, data_unit, decimal_places, bin_desc_0, bin_desc_1) " +
            "VALUES (@dev, @nr, @online, @bind, @dataType, @name, @unit, @dec, @bin0, @bin1); SELECT CAST(SCOPE_IDENTITY() AS int)",
            ("@dev", idDev), ("@nr", ch.Nr), ("@online", isOnline), ("@bind", bindToRecord), ("@dataType", (byte)(ch.State.HasValue ? 2 : 1)),
            ("@name", ch.Quantity), ("@unit", ch.Unit), ("@dec", ch.DecimalPlaces), ("@bin0", ch.BinDesc0), ("@bin1", ch.BinDesc1));
        return Convert.ToInt32(await insert.ExecuteScalarAsync(ct), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds a parameterized command enlisted in tx, which is null outside a transaction. Null
    /// becomes DBNull.Value because a parameter whose value is null counts as not supplied.
    /// DateTime parameters are set to DateTime2, since AddWithValue would map them to datetime,
    /// whose range and precision are narrower.
    /// </summary>
    private static SqlCommand Command(SqlConnection cn, SqlTransaction? tx, string sql, params (string Name, object? Value)[] parameters)
    {
        var cmd = new SqlCommand(sql, cn, tx);
        foreach (var (name, value) in parameters)
        {
            var p = cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            if (value is DateTime)
                p.SqlDbType = SqlDbType.DateTime2;
        }
        return cmd;
    }
}
