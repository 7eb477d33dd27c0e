/*
 * Supplies JWT bearer validation with the OpenID Connect configuration of whichever tenant issued
 * the incoming token. It reads the bearer token from the current request without validating it and
 * takes the last path segment of the issuer as the tenant key. It then looks up that tenant's
 * Keycloak settings and fetches the realm's discovery document. Along the way it stores the tenant
 * and its expected client ID in HttpContext.Items, which OnTokenValidated and
 * TenantContextMiddleware read later.
 */
using Dx.Api.Domain.Configuration.AppSetting;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

public class MultiTenantConfigurationManager : IConfigurationManager<OpenIdConnectConfiguration>
{
    private readonly IDictionary<string, TenantConfiguration> _tenantConfigs;
    private readonly IConfigurationRetriever<OpenIdConnectConfiguration> _retriever;
    private readonly IHttpContextAccessor _ctx;

    public MultiTenantConfigurationManager(IDictionary<string, TenantConfiguration> tenantConfigs, IHttpContextAccessor ctx)
    {
        _tenantConfigs = tenantConfigs;
        _retriever = new OpenIdConnectConfigurationRetriever();
        _ctx = ctx;
    }

    public async Task<OpenIdConnectConfiguration> GetConfigurationAsync(CancellationToken cancel)
    {
        var httpContext = _ctx.HttpContext;
        if (httpContext == null)
        {
            throw new Exception("HttpContext not available");
        }

        string? authHeader = httpContext.Request.Headers["Authorization"];
        // Only a header that begins with exactly "Bearer " is accepted; Substring(7) strips that
        // prefix.
        var token = authHeader?.StartsWith("Bearer ") == true ? authHeader.Substring(7) : null;

        if (string.IsNullOrEmpty(token))
        {
            throw new SecurityTokenException("No access token");
        }

        var handler = new JwtSecurityTokenHandler();
        // ReadJwtToken only parses the token and throws if it is malformed. The signature is
        // checked later against keys from the configuration this method returns.
        var jwtToken = handler.ReadJwtToken(token);
        var issuer = jwtToken.Issuer;
        if (string.IsNullOrEmpty(issuer))
        {
            throw new SecurityTokenException("Issuer not found in token");
        }

        var tenant = issuer.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        if (string.IsNullOrEmpty(tenant) || !_tenantConfigs.ContainsKey(tenant))
        {
            throw new SecurityTokenException($"Unknown tenant/realm: {tenant}");
        }
        httpContext.Items["Tenant"] = tenant;

        var config = _tenantConfigs[tenant];
        var metadataAddress = $"{config.Keycloak.ApiUrl}/realms/{config.Keycloak.Realm}/.well-known/openid-configuration";
        // OnTokenValidated compares the token's aud claims against this client ID.
        httpContext.Items["TenantAudience"] = config.Keycloak.ClientId;

        var documentRetriever = new HttpDocumentRetriever { RequireHttps = metadataAddress.StartsWith("https://") };
        return await _retriever.GetConfigurationAsync(metadataAddress, documentRetriever, cancel);
    }

    public void RequestRefresh()
    {
    }
}
