/*
 * Contract for listing the tenant's dashboards wrapped in a ResponseModel.
 */
using Dx.Api.External;
using Dx.Api.External.Dashboard;

namespace Dx.Api.Services.Dashboard;

public interface IDashboardService
{
    Task<ResponseModel<List<ReportDashboardDTO>>> GetAllDashboards();
}
