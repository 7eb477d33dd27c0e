/*
 * Signs a user in with the OAuth password grant against the realm of whichever tenant is current,
 * reading that tenant's Keycloak settings on every call. A 401 answer becomes
 * UnauthorizedAccessException. Any other failure becomes an IntegrationException that carries the
 * response body. A success is parsed into AuthResponseDTO.
 */
using System.Net;
using Dx.Api.Domain.Configuration.AppSetting;
using Dx.Api.Domain.Configuration.Keycloak;
using Dx.Api.Domain.Exceptions;
using Dx.Api.External.User;
using Newtonsoft.Json;

namespace Dx.Api.Data.Api.Keycloak;

/// <summary>
/// The password grant against the current tenant's realm.
/// </summary>
public class KeycloakClient(HttpClient httpClient, TenantOptions<KeycloakConfiguration> keycloakOptions) : IKeycloakClient
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly TenantOptions<KeycloakConfiguration> _keycloakOptions = keycloakOptions;

    public async Task<AuthResponseDTO> GetToken(string username, string password)
    {
        // Throws InvalidOperationException when no tenant is set or the tenant is unknown, before
        // any request goes out.
        var config = _keycloakOptions.Value;
        // With Realm demo the form goes to ApiUrl followed by
        // /realms/demo/protocol/openid-connect/token.
        var response = await _httpClient.PostAsync(
            $"{config.ApiUrl}/realms/{config.Realm}/protocol/openid-connect/token",
            new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["client_id"] = config.ClientId,
                ["client_secret"] = config.ClientSecret,
                ["username"] = username,
                ["password"] = password,
            }));
        // Read before the status checks so the failure path can hand the body to
        // IntegrationException.
        var content = await response.Content.ReadAsStringAsync();

        // Checked ahead of the general test, since a 401 also fails IsSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException($"Keycloak refused the sign-in of {username}");
        }
        if (!response.IsSuccessStatusCode)
        {
            throw new IntegrationException(content);
        }

        return JsonConvert.DeserializeObject<AuthResponseDTO>(content)!;
    }
}
