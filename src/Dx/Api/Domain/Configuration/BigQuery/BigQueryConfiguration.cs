/*
 * Project and dataset that BigQueryService joins into the transactions table's path.
 */
namespace Dx.Api.Domain.Configuration.BigQuery;

public class BigQueryConfiguration
{
    public string ProjectId { get; set; } = "";

    public string Dataset { get; set; } = "";
}
