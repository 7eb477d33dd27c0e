/*
 * Reads a principal's identifier from its email claim: null if absent, throws if several exist.
 */
using System.Security.Claims;

namespace Dx.Api.Extensions
{
    public static class ClaimExtensions
    {
        public static string? Id(this ClaimsPrincipal principal)
        {
            return principal.Claims.SingleOrDefault(x => x.Type == ClaimTypes.Email)?.Value;
        }
    }
}
