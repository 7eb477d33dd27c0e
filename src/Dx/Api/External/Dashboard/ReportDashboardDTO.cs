/*
 * Outward copy of a ReportDashboard row that DashboardService fills field by field.
 */
namespace Dx.Api.External.Dashboard;

public class ReportDashboardDTO
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string DashboardId { get; set; } = "";
}
