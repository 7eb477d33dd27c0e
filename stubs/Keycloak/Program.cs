// Stand-in for the Keycloak sign-in server: for each realm of its settings, the password grant of its
// clients and users, the discovery document and the signing key. Tokens are RS256 JWTs.
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var app = WebApplication.CreateBuilder(args).Build();
// A new key at each start, so older tokens stop verifying; Keycloak keeps realm keys across
// restarts.
var rsa = RSA.Create(2048);
var signingKey = new RsaSecurityKey(rsa) { KeyId = "stand-in" };

string Issuer(HttpRequest request, string realm) => $"{request.Scheme}://{request.Host}/realms/{realm}";
IConfigurationSection? Realm(string realm) => app.Configuration.GetSection($"Realms:{realm}") is { } s && s.Exists() ? s : null;

app.MapGet("/realms/{realm}/.well-known/openid-configuration", (HttpRequest request, string realm) =>
    Realm(realm) is null ? Results.NotFound() : Results.Ok(new
    {
        issuer = Issuer(request, realm),
        token_endpoint = Issuer(request, realm) + "/protocol/openid-connect/token",
        jwks_uri = Issuer(request, realm) + "/protocol/openid-connect/certs",
    }));

app.MapGet("/realms/{realm}/protocol/openid-connect/certs", (string realm) =>
{
    var key = rsa.ExportParameters(false);
    return Realm(realm) is null ? Results.NotFound() : Results.Ok(new
    {
        keys = new[]
        {
            new { kty = "RSA", use = "sig", alg = "RS256", kid = signingKey.KeyId, n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) },
        },
    });
});

app.MapPost("/realms/{realm}/protocol/openid-connect/token", async (HttpRequest request, string realm) =>
{
    if (Realm(realm) is not { } settings)
    {
        return Results.NotFound();
    }

    var form = await request.ReadFormAsync();
    string clientId = form["client_id"].ToString(), username = form["username"].ToString();
    if (form["grant_type"] != "password")
    {
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    }
    if (settings[$"Clients:{clientId}"] is not { } secret || secret != form["client_secret"])
    {
        return Results.Json(new { error = "invalid_client" }, statusCode: StatusCodes.Status401Unauthorized);
    }
    if (settings[$"Users:{username}:Password"] is not { } password || password != form["password"])
    {
        return Results.Json(new { error = "invalid_grant", error_description = "Invalid user credentials" }, statusCode: StatusCodes.Status401Unauthorized);
    }

    // Here aud carries the client id and sub the username; Keycloak names the client in azp and
    // gives sub the user's id.
    var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = Issuer(request, realm),
        Audience = clientId,
        Expires = DateTime.UtcNow.AddMinutes(5),
        Claims = new Dictionary<string, object>
        {
            ["sub"] = username,
            ["preferred_username"] = username,
            ["email"] = settings[$"Users:{username}:Email"]!,
        },
        SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256),
    });
    // refresh_token is random bytes that no endpoint here redeems.
    return Results.Ok(new
    {
        access_token = accessToken,
        expires_in = 300,
        refresh_token = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32)),
        token_type = "Bearer",
    });
});

app.Run();
