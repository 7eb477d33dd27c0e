// Stand-in for DevExpress's dashboard component (not served here): the viewer's endpoints over the configurator.
using DevExpress.DashboardWeb;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;

namespace DevExpress.DashboardAspNetCore;

public abstract class DashboardController(DashboardConfigurator configurator, IDataProtectionProvider dataProtectionProvider) : ControllerBase
{
    private readonly DashboardConfigurator _configurator = configurator;

    public IActionResult Dashboards() => Ok(_configurator.Storage!.GetDashboardIds().Select(id => new
    {
        id,
        title = _configurator.Storage.LoadDashboard(id).Root?.Element("Title")?.Attribute("Text")?.Value
    }));

    public IActionResult Dashboard(string id) =>
        Content(_configurator.Storage!.LoadDashboard(id).ToString(), "application/xml");

    public IActionResult Data(string id) => Ok(_configurator.LoadData(id));
}
