/*
 * One stored failure: endpoint, exception message, user, HTTP status and optional body.
 */
namespace Dx.Api.Domain;

public class ErrorLog : Entity
{
    public string Endpoint { get; set; } = "";

    public string Message { get; set; } = "";

    public string? UserId { get; set; }

    public int StatusCode { get; set; }

    public string? Content { get; set; }
}
