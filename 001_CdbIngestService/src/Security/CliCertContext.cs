namespace CdbIngestService.Security;

/// <summary>
/// The client certificate of an HTTPS request, checked against the trusted CAs.
/// </summary>
public sealed class CliCertContext
{
    public required string MatchedTrustedCaThumbprintSha256 { get; init; }
}
