/*
 * Contract for trading a user's name and password for an OAuth token set.
 */
using Dx.Api.External.User;

namespace Dx.Api.Data.Api.Keycloak;

public interface IKeycloakClient
{
    Task<AuthResponseDTO> GetToken(string username, string password);
}
