// Stand-in for Google's BigQuery client (not served here): one row of a result, by field name.
namespace Google.Cloud.BigQuery.V2;

public class BigQueryRow(Dictionary<string, object?> values)
{
    public object? this[string name] => values[name];
}
