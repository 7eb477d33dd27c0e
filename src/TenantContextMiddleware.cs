/*
 * Sets the ambient TenantContext.CurrentTenant for the request, preferring the tenant stored
 * during token handling and falling back to the X-Tenant-ID header. With neither present, it
 * leaves the value as it was.
 */
using Dx.Api.Data;

public class TenantContextMiddleware
{
    private readonly RequestDelegate _next;

    public TenantContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var tenant = context.Items["Tenant"] as string;
        if (tenant != null)
        {
            TenantContext.CurrentTenant = tenant;
        }
        else if (context.Request.Headers.TryGetValue("X-Tenant-ID", out var headerTenant))
        {
            TenantContext.CurrentTenant = headerTenant;
        }

        await _next(context);
    }
}
