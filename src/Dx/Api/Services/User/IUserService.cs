/*
 * Contract for signing a user in and returning the token set.
 */
using Dx.Api.External.User;

namespace Dx.Api.Services.User;

public interface IUserService
{
    Task<AuthResponseDTO> Login(LoginRequest request);
}
