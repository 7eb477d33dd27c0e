/*
 * Drives the API end to end through the fixture: Swagger paths, sign-in and its failures, token
 * checks, the per-tenant cache, and the transactions and dashboard endpoints. All tests share one
 * fixture, so database rows and the Keycloak process carry over between them.
 */
using System.Net;
using Dapper;
using Dx.Api.Data;
using Dx.Api.Data.Sql;
using Dx.Api.Domain;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Dx.Api.Tests;

public class ApiTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    [Fact]
    public async Task SwaggerNamesTheEndpoints()
    {
        var paths = (JObject)JObject.Parse(await api.Client.GetStringAsync("/swagger/v1/swagger.json"))["paths"]!;

        // Order matters, because Assert.Equal compares the sequences element by element.
        Assert.Equal(["/Auth/login", "/api/Dashboard", "/api/Dashboard/transactions"], paths.Properties().Select(p => p.Name));
    }

    [Fact]
    public async Task SignedInUserListsTheTenantsDashboards()
    {
        // Succeeds only if alice with this password is a user of the demo realm in the Keycloak
        // server's settings.
        var login = await api.Login("demo", "alice", "alice-password");
        var token = JObject.Parse(await login.Content.ReadAsStringAsync())["data"]!;
        var dashboards = await api.Get("/api/Dashboard", token["access_token"]!.ToString());

        Assert.Equal("Bearer", token["token_type"]!.ToString());
        // Expects camelCase names and the one row the fixture inserted, with Id 1.
        Assert.Equal("""{"data":[{"id":1,"name":"Sales","dashboardId":"transactions"}]}""", await dashboards.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FailedLoginsAnswerTheMiddlewaresErrorAndAreLogged()
    {
        // A wrong password draws a 401 from Keycloak, which KeycloakClient raises as
        // UnauthorizedAccessException.
        var wrongPassword = await api.Login("demo", "alice", "bob-password");
        var noTenant = await api.Login(null, "alice", "alice-password");
        using var broken = api.Database("broken");
        // The Keycloak server answers 404 for this realm, which is neither 401 nor a success, so
        // an IntegrationException and a 500 follow.
        api.Tenants["broken"].Keycloak = new() { ApiUrl = api.KeycloakUrl, Realm = "unknown" };
        var keycloakFailure = await api.Login("broken", "alice", "alice-password");

        Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
        Assert.Contains("You are not authorised to access this resource", await wrongPassword.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, noTenant.StatusCode);
        Assert.Contains("No tenant could be identified", await noTenant.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, keycloakFailure.StatusCode);
        using var demo = api.Database("demo");
        // Contains rather than Equal, since the demo database is shared by all tests; the broken
        // tenant's database is new and should hold exactly this one row.
        Assert.Contains(401, demo.Query<int>("SELECT StatusCode FROM ErrorLog WHERE Endpoint = 'POST:/auth/login'"));
        Assert.Equal([500], broken.Query<int>("SELECT StatusCode FROM ErrorLog"));
    }

    [Theory]
    [InlineData("/api/Dashboard")]
    [InlineData("/api/v1/dashboard/dashboards")]
    public async Task EndpointsRefuseCallsWithoutToken(string url)
    {
        // Covers both the API controller and the dashboard viewer's route.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Get(url, null)).StatusCode);
    }

    [Fact]
    public async Task TokenOfAnotherClientIsRefused()
    {
        using var http = new HttpClient();
        // Asks the Keycloak server directly for a token of another client of the demo realm, so it
        // differs from a login token in its client, carried as aud.
        var response = await http.PostAsync(api.KeycloakUrl + "/realms/demo/protocol/openid-connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["client_id"] = "reports-app",
            ["client_secret"] = "reports-app-secret",
            ["username"] = "alice",
            ["password"] = "alice-password",
        }));
        var token = JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"]!.ToString();

        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Get("/api/Dashboard", token)).StatusCode);
    }

    [Fact]
    public async Task CachedDashboardsStayWithTheirTenant()
    {
        // Resolves the repository the app registers, with the tenant set by hand instead of by a
        // request.
        using var scope = api.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IEntityRepository<ReportDashboard>>();
        api.Database("north").Dispose();
        api.Database("south").Dispose();

        TenantContext.CurrentTenant = "north";
        // Reading first puts north's empty list in any cache; Add must drop it, or north would
        // read empty again.
        Assert.Empty(await repository.GetAll());
        await repository.Add(new ReportDashboard { Name = "North", DashboardId = "transactions" });
        var north = await repository.GetAll();
        TenantContext.CurrentTenant = "south";
        // South reads after north's list was cached, so a cache key without the tenant would
        // return North here.
        var south = await repository.GetAll();

        Assert.Equal("North", Assert.Single(north).Name);
        Assert.Empty(south);
    }

    [Fact]
    public async Task TransactionsAreTheFirst100RowsOfTheTenantsTable()
    {
        // Expects 100 of the fixture's 101 rows, so the limit shows; row 1's amount is 1 + 0.5.
        var response = await api.Get("/api/Dashboard/transactions", await api.Token("bob", "bob-password"));
        var rows = (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["data"]!;

        Assert.Equal(100, rows.Count);
        Assert.Equal("""{"id":1,"store":"store 1","amount":1.5}""", rows[0].ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public async Task DashboardEndpointsServeTheShippedDashboardAndItsData()
    {
        var token = await api.Token("alice", "alice-password");

        // The list comes from the stored dashboard files, each title read from the file's Title
        // element.
        var list = await (await api.Get("/api/v1/dashboard/dashboards", token)).Content.ReadAsStringAsync();
        var dashboard = await (await api.Get("/api/v1/dashboard/dashboard/transactions", token)).Content.ReadAsStringAsync();
        // The data source name is passed to a DataLoading handler, which must return the same 100
        // transactions.
        var data = JArray.Parse(await (await api.Get("/api/v1/dashboard/data/TransactionsDataSource", token)).Content.ReadAsStringAsync());

        Assert.Equal("""[{"id":"transactions","title":"Transactions"}]""", list);
        Assert.Contains("""<ObjectDataSource Name="TransactionsDataSource" """, dashboard);
        Assert.Equal(100, data.Count);
        Assert.Equal("store 1", data[0]["store"]!.ToString());
    }
}
