/*
 * Helpers for the HTML diagnostics page. TryGetInterfaces and GetNetworkInterfaceName read the
 * machine's network adapters, and BuildFullPage wraps a finished body in a complete document with
 * the inline stylesheet from GetDiagCss. Row and Html encode text for definition lists, and
 * NormalizeIpAddress unwraps IPv4-mapped IPv6 addresses so they compare equal to plain IPv4 ones.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;

namespace CdbService.Common.Diagnostics;

public static class DiagnosticPage
{
    /// <summary>
    /// There is one entry per IPv4 address, not per adapter, so an adapter with two addresses gives
    /// two entries with the same Name and Description.
    /// </summary>
    public sealed class NetInterfaceInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string IP { get; set; } = string.Empty;
        public bool IsInterfaceUp { get; set; }
        public bool IsLoopback { get; set; }
    }
    /// <summary>
    /// All exceptions are caught here. On success, error is empty and the list may still be empty;
    /// on any failure during enumeration, it returns an empty array with the exception message in
    /// error.
    /// </summary>
    public static IReadOnlyList<NetInterfaceInfo> TryGetInterfaces(out string error)
    {
        try
        {
            var result = new List<NetInterfaceInfo>();

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool isUp = nic.OperationalStatus == OperationalStatus.Up;
                bool isLoopbackByNicType = nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;

                // An adapter whose IP properties cannot be read is skipped rather than failing the
                // whole list.
                IPInterfaceProperties ipProps;
                try
                {
                    ipProps = nic.GetIPProperties();
                }
                catch
                {
                    // Nekteré virtuální/odpojené adaptéry občas nejdou načíst
                    continue;
                }

                foreach (var unicast in ipProps.UnicastAddresses)
                {
                    var addr = unicast.Address;

                    // Only IPv4 addresses are listed; every IPv6 address is dropped.
                    if (addr.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    bool isLoopback = isLoopbackByNicType || IPAddress.IsLoopback(addr);

                    result.Add(new NetInterfaceInfo
                    {
                        Name = nic.Name,
                        Description = nic.Description,
                        IP = addr.ToString(),
                        IsInterfaceUp = isUp,
                        IsLoopback = isLoopback
                    });
                }
            }

            error = string.Empty;
            return result
                .OrderBy(i => i.IP, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception ex)
        {
            error = "Error occured durring enumerating network interfaces: " + ex.Message;
            return Array.Empty<NetInterfaceInfo>();
        }
    }



    /// <summary>
    /// Only title is encoded. Body is inserted as is, so it must already be valid, encoded HTML,
    /// such as the fragment from GetDiagHtmlDbDiagnostics.
    /// </summary>
    public static string BuildFullPage(string title, string body)
    {
        return $@"  <!DOCTYPE html>
  <html lang=""en"">
  <head>
    <meta charset=""utf-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
    <meta http-equiv=""cache-control"" content=""no-cache"">
    <meta http-equiv=""pragma"" content=""no-cache"">
    <title>{Html(title)}</title>
    <style>
{GetDiagCss()}
    </style>
  </head>
  <body>
{body}
  </body>
</html>";
    }


    /// <summary>
    /// Writes one &lt;dt&gt;/&lt;dd&gt; pair for use inside a &lt;dl&gt;, which the stylesheet lays
    /// out as a two-column grid. Both parts are encoded, and a null value gives an empty
    /// &lt;dd&gt;.
    /// </summary>
    public static void Row(StringBuilder sb, string key, object? value)
    {
        sb.AppendLine($"<dt>{Html(key)}</dt>");
        sb.AppendLine($"<dd>{Html(value?.ToString() ?? string.Empty)}</dd>");
    }

    public static string Html(string value)
        => WebUtility.HtmlEncode(value ?? string.Empty);
    public static string GetDiagCss()
    {
        return @"  body {
    margin: 0;
    padding: 24px;
    background: #f7f7f7;
    color: #333;
    font: 14px Arial, Helvetica, Verdana, sans-serif;
  }

  main {
    max-width: 1100px;
    margin: 0 auto;
  }

  section {
    margin-bottom: 16px;
    padding: 16px 20px;
    background: #fff;
    border: 1px solid #ddd;
    border-radius: 8px;
    box-shadow: 0 2px 6px rgba(0, 0, 0, 0.08);
  }

  h1,
  h2,
  h3 {
    margin: 0 0 12px;
  }

  h1 {
    font-size: 22px;
  }

  h2 {
    font-size: 16px;
  }

  h3 {
    margin-top: 16px;
    font-size: 14px;
  }

  dl {
    display: grid;
    grid-template-columns: max-content 1fr;
    gap: 6px 16px;
    margin: 0;
  }

  dt {
    color: #555;
    font-weight: bold;
  }

  dd {
    margin: 0;
    font-weight: bold;
    overflow-wrap: anywhere;
  }

  dl.unbolded dt,
  dl.unbolded dd {
    font-weight: normal;
  }

  ul {
    margin: 8px 0 0 22px;
    padding: 0;
  }

  li {
    margin: 4px 0;
  }

  .passed {
    color: #16803a;
    font-weight: bold;
  }

  .failed {
    color: #c93434;
    font-weight: bold;
  }

  .card {
    display: inline-block;
    padding: 12px 14px;
    background: #f6f6f6;
    border: 1px solid #ddd;
    border-radius: 8px;
  }

    .card dl {
      grid-template-columns: max-content auto;
      gap: 8px 12px;
    }

    .card div {
      margin: 12px 0;
      padding-top: 6px;
      border-top: 1px solid #ddd;
    }

    .card .note {
  grid-column: 1 / -1;
  margin-top: 8px;
  padding-top: 8px;
  color: #555;
  font-weight: normal;
}

  .value {
    display: inline-block;
    min-width: 300px;
    padding: 3px 8px;
    background: #fff;
    border: 1px solid #ccc;
    border-radius: 4px;
    font-weight: normal;
  }

  table {
    width: 100%;
    border-collapse: collapse;
  }

  th,
  td {
    padding: 6px 8px;
    border-bottom: 1px solid #ddd;
    text-align: left;
  }";
    }
    public static IPAddress? NormalizeIpAddress(IPAddress? address)
    {
        if (address?.IsIPv4MappedToIPv6 == true)
        {
            return address.MapToIPv4();
        }

        return address;
    }
    public static string? GetNetworkInterfaceName(IPAddress? localIpAddress)
    {
        if (localIpAddress == null)
            return null;

        if (localIpAddress.IsIPv4MappedToIPv6)
            localIpAddress = localIpAddress.MapToIPv4();

        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            var props = nic.GetIPProperties();

            foreach (var unicast in props.UnicastAddresses)
            {
                var nicAddress = unicast.Address;

                if (nicAddress.IsIPv4MappedToIPv6)
                    nicAddress = nicAddress.MapToIPv4();

                if (nicAddress.Equals(localIpAddress))
                    return nic.Name;
            }
        }

        return null;
    }
}
