// Stand-in for Google's BigQuery client (not served here): the types of query parameters.
namespace Google.Cloud.BigQuery.V2;

public enum BigQueryDbType
{
    Int64
}
