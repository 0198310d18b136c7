/*
 * A per-interval map to a single table name, with no ident level.
 */
namespace CalleLia.TableNames.Aggregations
{
    public class PrecompStateTableNames : TableNames<string>
    {
    }
}
