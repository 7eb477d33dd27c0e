/*
 * Serves dashboard-related JSON to authenticated callers under the api/Dashboard route, where the
 * controller token resolves from the class name. The dashboard list comes from the dashboard
 * service and is returned as delivered. Transaction rows come from the BigQuery service as a
 * DataTable and are wrapped in a ResponseModel before being sent.
 */
using System.Data;
using Dx.Api.External;
using Dx.Api.External.Dashboard;
using Dx.Api.Services.BigQuery;
using Dx.Api.Services.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using DevExpress.DashboardWeb;

namespace Dx.Api.Controllers.V1;

[Authorize]
[ApiController]
[Route("api/[controller]")]
public class DashboardController(
    IDashboardService dashboardService,
    IBigQueryService bigQueryService,
    DashboardConfigurator dashboardConfigurator,
    IWebHostEnvironment env) : ControllerBase
{
    private readonly IDashboardService _dashboardService = dashboardService;
    private readonly IBigQueryService _bigQueryService = bigQueryService;
    private readonly DashboardConfigurator _dashboardConfigurator = dashboardConfigurator;
    private readonly IWebHostEnvironment _env = env;

    [HttpGet]
    [ProducesResponseType(typeof(ResponseModel<List<ReportDashboardDTO>>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetAllDashboards()
    {
        // The service already returns the response envelope, so it goes to Ok as is; this action
        // itself never builds a 400 response.
        var response = await _dashboardService.GetAllDashboards();
        return Ok(response);
    }

    [HttpGet("transactions")]
    [ProducesResponseType(typeof(ResponseModel<List<Dictionary<string, object?>>>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetTransactions()
    {
        var rows = await _bigQueryService.GetTransactions(100);
        // Unlike the list endpoint, the envelope is built here around the DataTable that the
        // service returns.
        return Ok(new ResponseModel<DataTable>(rows));
    }
}
