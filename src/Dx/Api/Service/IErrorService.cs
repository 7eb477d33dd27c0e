/*
 * Contract for storing a failed call's endpoint, error, user, status and body.
 */
namespace Dx.Api.Service;

public interface IErrorService
{
    Task LogError(string endpoint, Exception e, string? userId, int statusCode, string? content = null);
}
