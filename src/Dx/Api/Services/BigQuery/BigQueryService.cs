/*
 * Fetches at most limit rows of the current tenant's transactions table from BigQuery into a
 * DataTable. The table has one object-typed column per result field, in schema order.
 */
using System.Data;
using Dx.Api.Domain.Configuration.AppSetting;
using Dx.Api.Domain.Configuration.BigQuery;
using Google.Cloud.BigQuery.V2;

namespace Dx.Api.Services.BigQuery;

public class BigQueryService(TenantOptions<BigQueryConfiguration> bigQueryOptions) : IBigQueryService
{
    private readonly TenantOptions<BigQueryConfiguration> _bigQueryOptions = bigQueryOptions;

    public async Task<DataTable> GetTransactions(int limit)
    {
        var config = _bigQueryOptions.Value;
        // A new client is created on each call for the tenant's project.
        var client = BigQueryClient.Create(config.ProjectId);
        // limit goes in as a query parameter; only the table path is spliced in from
        // configuration.
        var results = await client.ExecuteQueryAsync(
            $"SELECT * FROM `{config.ProjectId}.{config.Dataset}.transactions` LIMIT @limit",
            [new BigQueryParameter("limit", BigQueryDbType.Int64, limit)]);

        var table = new DataTable();
        foreach (var field in results.Schema.Fields)
        {
            table.Columns.Add(field.Name, typeof(object));
        }
        foreach (var row in results)
        {
            table.Rows.Add(results.Schema.Fields.Select(f => row[f.Name]).ToArray());
        }

        return table;
    }
}
