// Stand-in for DevExpress's dashboard component (not served here): registers what its controllers need.
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddDevExpressControls(this IServiceCollection services)
    {
        services.AddDataProtection();
        return services;
    }
}
