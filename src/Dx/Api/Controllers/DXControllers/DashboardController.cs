/*
 * Exposes the DevExpress dashboard endpoints only to authenticated callers, handing the injected
 * configurator and data protection provider unchanged to the library's base controller.
 */
using DevExpress.DashboardAspNetCore;
using DevExpress.DashboardWeb;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;

namespace Dx.Api.Controllers.DXControllers;

[Authorize]
public class DashboardController : DevExpress.DashboardAspNetCore.DashboardController
{
    public DashboardController(DashboardConfigurator configurator, IDataProtectionProvider dataProtectionProvider)
        : base(configurator, dataProtectionProvider)
    {
    }
}
