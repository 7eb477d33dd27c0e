using Dx.Api.Data;

namespace Dx.Api.Domain.Configuration.AppSetting;

/// <summary>
/// The current tenant's section of type <typeparamref name="T"/> among the properties of its
/// <see cref="TenantConfiguration"/>.
/// </summary>
public class TenantOptions<T>(IDictionary<string, TenantConfiguration> tenantConfigs)
{
    private readonly IDictionary<string, TenantConfiguration> _tenantConfigs = tenantConfigs;

    public T Value
    {
        get
        {
            var tenant = TenantContext.CurrentTenant;
            if (string.IsNullOrEmpty(tenant) || !_tenantConfigs.TryGetValue(tenant, out var config))
            {
                throw new InvalidOperationException($"Unknown tenant: {tenant}");
            }

            return (T)typeof(TenantConfiguration).GetProperties().Single(p => p.PropertyType == typeof(T)).GetValue(config)!;
        }
    }
}
