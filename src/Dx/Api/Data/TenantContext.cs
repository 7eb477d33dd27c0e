/*
 * Keeps the current tenant id in an AsyncLocal, so it follows awaits within one flow.
 */
namespace Dx.Api.Data;

public static class TenantContext
{
    private static readonly AsyncLocal<string?> _currentTenant = new();

    public static string? CurrentTenant
    {
        get => _currentTenant.Value;
        set => _currentTenant.Value = value;
    }
}
