// Stand-in for Google's BigQuery client (not served here): a named query parameter.
namespace Google.Cloud.BigQuery.V2;

public class BigQueryParameter(string name, BigQueryDbType type, object value)
{
    public string Name { get; } = name;

    public object Value { get; } = value;
}
