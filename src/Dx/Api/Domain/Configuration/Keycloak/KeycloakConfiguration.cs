/*
 * Server address, realm and client credentials that KeycloakClient posts for a tenant's password
 * grant.
 */
namespace Dx.Api.Domain.Configuration.Keycloak;

public class KeycloakConfiguration
{
    public string ApiUrl { get; set; } = "";

    public string Realm { get; set; } = "";

    public string ClientId { get; set; } = "";

    public string ClientSecret { get; set; } = "";
}
