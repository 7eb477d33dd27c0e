/*
 * Fixed message; the third party's raw response body is kept in Content.
 */
namespace Dx.Api.Domain.Exceptions;

public class IntegrationException(string content) : Exception("A third party answered with an error")
{
    public string Content { get; } = content;
}
