// Stand-in for Google's BigQuery client (not served here): one field of a result.
namespace Google.Cloud.BigQuery.V2;

public class TableFieldSchema
{
    public string Name { get; set; } = "";
}
