/*
 * Lists the current tenant's report dashboards, copying each row into a DTO and wrapping the list
 * in a ResponseModel; no rows give an empty list.
 */
using Dx.Api.Data.Sql;
using Dx.Api.Domain;
using Dx.Api.External;
using Dx.Api.External.Dashboard;

namespace Dx.Api.Services.Dashboard;

public class DashboardService(IEntityRepository<ReportDashboard> repository) : IDashboardService
{
    private readonly IEntityRepository<ReportDashboard> _repository = repository;

    public async Task<ResponseModel<List<ReportDashboardDTO>>> GetAllDashboards()
    {
        var dashboards = await _repository.GetAll();
        return new ResponseModel<List<ReportDashboardDTO>>(dashboards
            .Select(d => new ReportDashboardDTO { Id = d.Id, Name = d.Name, DashboardId = d.DashboardId })
            .ToList());
    }
}
