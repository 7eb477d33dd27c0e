/*
 * Contract for reading up to limit transaction rows as a DataTable.
 */
using System.Data;

namespace Dx.Api.Services.BigQuery;

public interface IBigQueryService
{
    Task<DataTable> GetTransactions(int limit);
}
