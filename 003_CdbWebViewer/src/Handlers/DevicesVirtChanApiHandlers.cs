/*
 * Reads all rows of dbo.procSelectDevicesVirtChans and folds the flat list into a tree of devices,
 * each holding its channels. GetTreeAsync does this in one forward pass. It relies on the
 * procedure returning each device's rows together, with a bound record row directly after its
 * online row. The text demo handler reuses GetTreeAsync and walks the same tree recursively,
 * writing one indented line per node.
 */
using CdbWebViewer.Services;
using System.Text;
using Dapper;
using Microsoft.AspNetCore.Http.HttpResults;

namespace CdbWebViewer.Handlers;

/// <summary>Builds DevicesVirtChan tree responses from stored procedure output.</summary>
public class DevicesVirtChanTreeHandler
{
    /// <summary>Handles tree endpoint.</summary>
    public static async Task<IResult> HandleAsync(
        ILogger<DevicesVirtChanTreeHandler> logger,
        ISqlConnectionFactory sqlConnectionFactory
        )
    {
        return Results.Json(await GetTreeAsync(logger, sqlConnectionFactory));
    }

    /// <summary>Runs stored procedure and returns structured tree.</summary>
    public static async Task<List<DeviceNode>> GetTreeAsync(
        ILogger<DevicesVirtChanTreeHandler> logger,
        ISqlConnectionFactory sqlConnectionFactory
        )
    {
        logger.LogInformation("procSelectDevicesVirtChans tree called");

        // await using disposes the connection when the method returns, after the rows have been
        // materialized into a list.
        await using var connection = sqlConnectionFactory.Create();

        // Each filter is sent as a typed null, because an anonymous type member cannot be set to a
        // bare null. AsList gives indexed access, which the loop needs to look one row ahead.
        var rows = (await connection.QueryAsync<DevicesVirtChan>(
            "dbo.procSelectDevicesVirtChans",
            new {
                idOrderDepartment = (int?)null,
                showOnlyFavourite = (bool?)null,
                idGrp = (int?)null,
                idVirtualChannel = (int?)null,
                onlyActive = (bool?)null
            },
            commandType: System.Data.CommandType.StoredProcedure
            )).AsList();

        var roots = new List<DeviceNode>();
        DeviceNode? currentDevice = null;

        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];

            // The stored procedure returns each device as a consecutive block.
            if (currentDevice == null || currentDevice.serial_number != row.serial_number)
            {
                // A new node starts whenever the serial number differs from the previous row's,
                // and the first row of that block becomes the device data. A serial number that
                // came back in two separate blocks would get two DeviceNodes.
                currentDevice = new DeviceNode {
                    serial_number = row.serial_number,
                    data = row
                };

                roots.Add(currentDevice);
            }

            // An online row (is_online 1) with bind_online_to_rec set is joined only with the next
            // row, and only if that row is the same device, is a record row (is_online 0) and has
            // that bound ID. Example: (5, ch 10, online, bind 11) followed by (5, ch 11, record)
            // gives one joined node. A matching record row placed anywhere else stays a separate
            // channel.
            if (row.is_online == 1 && row.bind_online_to_rec.HasValue && i + 1 < rows.Count)
            {
                var nextRow = rows[i + 1];

                if (nextRow.serial_number == row.serial_number &&
                    nextRow.is_online == 0 &&
                    nextRow.id_virtual_channel == row.bind_online_to_rec.Value)
                {
                    currentDevice.channels.Add(CreateJoinedChannel(row, nextRow));
                    // Skips the record row already consumed by the joined node, so it is not added
                    // again as its own channel.
                    i++;
                    continue;
                }
            }

            // currentDevice is non-null here because the first branch sets it on the first row.
            currentDevice.channels.Add(CreateChannel(row));
        }

        return roots;
    }

    private static ChannelNode CreateJoinedChannel(
        DevicesVirtChan online,
        DevicesVirtChan record
        )
    {
        // The joined node carries the online row's ID and data, and holds both rows again as
        // children, online first and record second.
        return new ChannelNode {
            type = "joined",
            id_virtual_channel = online.id_virtual_channel,
            data = online,

            children = [
                CreateChannel(online),
                CreateChannel(record)
            ]
        };
    }

    private static ChannelNode CreateChannel(DevicesVirtChan row)
    {
        // Any nonzero is_online counts as online; zero means record.
        return new ChannelNode {
            type = row.is_online != 0 ? "online" : "record",
            id_virtual_channel = row.id_virtual_channel,
            data = row
        };
    }

    private static string GetDeviceName(DevicesVirtChan row)
    {
        return string.IsNullOrWhiteSpace(row.user_dev_name)
            ? row.dev_name ?? row.serial_number.ToString()
            : row.user_dev_name;
    }

    private static string GetChannelName(DevicesVirtChan row)
    {
        return string.IsNullOrWhiteSpace(row.user_chan_name)
            ? row.chan_name ?? row.id_virtual_channel.ToString()
            : row.user_chan_name;
    }
}

/// <summary>Device element of API tree.</summary>
public sealed class DeviceNode
{
    /// <summary>CDB serial number.</summary>
    public int serial_number { get; init; }

    /// <summary>Original stored procedure row.</summary>
    public DevicesVirtChan data { get; init; } = null!;

    /// <summary>Channels assigned to device.</summary>
    public List<ChannelNode> channels { get; init; } = new();
}

/// <summary>Channel element of API tree.</summary>
public sealed class ChannelNode
{
    /// <summary>online, record or joined.</summary>
    public string type { get; init; }

    /// <summary>Virtual channel ID.</summary>
    public int id_virtual_channel { get; init; }

    /// <summary>Original stored procedure row.</summary>
    public DevicesVirtChan? data { get; init; }

    /// <summary>Nested online/recording channels of joined channel.</summary>
    public List<ChannelNode>? children { get; init; }
}

/// <summary>Development endpoint that renders the structured API response in the same tree style as the frontend.</summary>
public class DevicesVirtChanTreeTextDemoHandler
{
    /// <summary>Handles development text preview endpoint.</summary>
    public static async Task<IResult> HandleAsync(
        ILogger<DevicesVirtChanTreeTextDemoHandler> logger,
        ILogger<DevicesVirtChanTreeHandler> treeLogger,
        ISqlConnectionFactory sqlConnectionFactory
        )
    {
        logger.LogInformation("DevicesVirtChan tree text preview called");

        var tree = await DevicesVirtChanTreeHandler.GetTreeAsync(treeLogger, sqlConnectionFactory);
        var sb = new StringBuilder();

        foreach (var device in tree)
        {
            // Writes lines such as "[ ] (device) 5 Pump", with the name chosen by GetDeviceName.
            sb.AppendLine($"[ ] (device) {device.serial_number} {GetDeviceName(device.data)}");

            foreach (var channel in device.channels)
            {
                WriteChannel(sb, channel, 1);
            }
        }

        return Results.Text(
            sb.ToString(),
            "text/plain; charset=utf-8"
            );
    }

    private static void WriteChannel(
        StringBuilder sb,
        ChannelNode channel,
        int level
        )
    {
        // Two spaces per level: top-level channels get two, and children of a joined node get
        // four.
        var indent = new string(' ', level * 2);
        var type = channel.type == "joined" ? "join" : channel.type;

        sb.Append(indent);
        sb.Append("[ ] ");
        sb.Append($"({type}) ");
        // GetTreeAsync sets data on every node, which the null-forgiving operators rely on. A
        // joined line shows the online row's channel number and name.
        sb.Append($"#{channel.data!.phys_chan_number}: ");
        sb.Append(GetChannelName(channel.data!));

        if (!string.IsNullOrWhiteSpace(channel.data!.data_unit))
        {
            sb.Append($" ({channel.data.data_unit})");
        }

        sb.AppendLine();

        if (channel.children == null)
        {
            return;
        }

        foreach (var child in channel.children)
        {
            WriteChannel(sb, child, level + 1);
        }
    }

    /// <summary>
    /// Uses user_dev_name when it is not blank, else dev_name, else the serial number as text. An
    /// empty dev_name is returned as is, because ?? only replaces null.
    /// </summary>
    private static string GetDeviceName(DevicesVirtChan data)
    {
        return string.IsNullOrWhiteSpace(data.user_dev_name)
            ? data.dev_name ?? data.serial_number.ToString()
            : data.user_dev_name;
    }

    /// <summary>
    /// Same fallback for channels: user_chan_name, then chan_name, then the virtual channel ID.
    /// </summary>
    private static string GetChannelName(DevicesVirtChan data)
    {
        return string.IsNullOrWhiteSpace(data.user_chan_name)
            ? data.chan_name ?? data.id_virtual_channel.ToString()
            : data.user_chan_name;
    }
}
