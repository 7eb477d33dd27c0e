/*
 * Stored row pairing a dashboard's display name with its dashboard id.
 */
namespace Dx.Api.Domain;

public class ReportDashboard : Entity
{
    public string Name { get; set; } = "";

    public string DashboardId { get; set; } = "";
}
