using Microsoft.Data.SqlClient;

namespace CdbWebViewer.Services;

/// <summary>
/// Wraps <see cref="SqlConnection"/> construction.
/// </summary>
public interface ISqlConnectionFactory
{
    /// <summary>
    /// Callers own the returned connection and must dispose it.
    /// </summary>
    SqlConnection Create();
}
