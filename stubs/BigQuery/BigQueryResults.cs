// Stand-in for Google's BigQuery client (not served here): a query's schema and rows.
using System.Collections;

namespace Google.Cloud.BigQuery.V2;

public class BigQueryResults(TableSchema schema, List<BigQueryRow> rows) : IEnumerable<BigQueryRow>
{
    public TableSchema Schema { get; } = schema;

    public IEnumerator<BigQueryRow> GetEnumerator() => rows.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
