// Stand-in for Google's BigQuery client (not served here): runs the query on the SQLite file that BIGQUERY_STANDIN_DB names.
using Microsoft.Data.Sqlite;

namespace Google.Cloud.BigQuery.V2;

public class BigQueryClient
{
    /// <summary>
    /// projectId is ignored in this stub, whereas the real Create binds the client to that project
    /// and uses default credentials.
    /// </summary>
    public static BigQueryClient Create(string projectId) => new();

    public async Task<BigQueryResults> ExecuteQueryAsync(string sql, IEnumerable<BigQueryParameter> parameters)
    {
        using var connection = new SqliteConnection($"Data Source={Environment.GetEnvironmentVariable("BIGQUERY_STANDIN_DB")}");
        await connection.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value);
        }

        using var reader = await command.ExecuteReaderAsync();
        var fields = Enumerable.Range(0, reader.FieldCount).Select(i => new TableFieldSchema { Name = reader.GetName(i) }).ToList();
        var rows = new List<BigQueryRow>();
        while (await reader.ReadAsync())
        {
            rows.Add(new BigQueryRow(fields.ToDictionary(f => f.Name, f => reader[f.Name] is DBNull ? null : reader[f.Name])));
        }

        return new BigQueryResults(new TableSchema { Fields = fields }, rows);
    }
}
