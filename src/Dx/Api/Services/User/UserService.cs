/*
 * Signs in by handing the request's name and password to the Keycloak client; its exceptions pass
 * through unchanged.
 */
using Dx.Api.Data.Api.Keycloak;
using Dx.Api.External.User;

namespace Dx.Api.Services.User;

public class UserService(IKeycloakClient keycloakClient) : IUserService
{
    private readonly IKeycloakClient _keycloakClient = keycloakClient;

    public Task<AuthResponseDTO> Login(LoginRequest request) => _keycloakClient.GetToken(request.Username, request.Password);
}
