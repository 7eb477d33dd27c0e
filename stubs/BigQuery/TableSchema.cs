// Stand-in for Google's BigQuery client (not served here): the fields of a result.
namespace Google.Cloud.BigQuery.V2;

public class TableSchema
{
    public List<TableFieldSchema> Fields { get; set; } = [];
}
