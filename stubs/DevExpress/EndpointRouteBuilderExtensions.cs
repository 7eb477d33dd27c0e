// Stand-in for DevExpress's dashboard component (not served here): maps the viewer's endpoints under a prefix.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace DevExpress.DashboardAspNetCore;

public static class EndpointRouteBuilderExtensions
{
    public static ControllerActionEndpointConventionBuilder MapDashboardRoute(this IEndpointRouteBuilder endpoints, string prefix, string controllerName) =>
        endpoints.MapControllerRoute("dashboard", prefix + "/{action}/{id?}", new { controller = controllerName });
}
