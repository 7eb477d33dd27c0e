/*
 * Starts the Keycloak server under stubs as a separate process on a free local port and waits
 * until it answers. It then fills a SQLite file with 101 transactions for the BigQuery client,
 * boots the API in memory and points the demo tenant at both. Tenant settings are edited in the
 * dictionary the app resolves, so tests can add tenants and databases at run time. Disposing stops
 * the app and the whole Keycloak process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Dapper;
using Dx.Api.Domain.Configuration.AppSetting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Dx.Api.Tests;

/// <summary>
/// The program with its demo tenant pointed at the Keycloak stand-in started here, at a database made from
/// the shipped schema with one dashboard row, and at a BigQuery stand-in file of 101 transactions.
/// </summary>
public class ApiFixture : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string _schema;
    private readonly Process _keycloak;
    private readonly WebApplicationFactory<Program> _factory = new();

    public ApiFixture()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the build output until it finds a folder holding stubs, taken as the
        // repository root.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root)!;
        }
        _schema = File.ReadAllText(Path.Combine(root, "src", "schema.sql"));

        // Port 0 lets the OS pick a free port; the listener stops again so the Keycloak process
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        KeycloakUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        _keycloak = Process.Start(new ProcessStartInfo("dotnet", ["run", "--project", Path.Combine(root, "stubs", "Keycloak"), "--urls", KeycloakUrl])
        {
            RedirectStandardOutput = true,
        })!;
        // The redirected output is drained in the background so a full pipe cannot stall the child
        // process.
        _keycloak.BeginOutputReadLine();
        using var http = new HttpClient();
        // Polls the demo discovery document every 500 ms. ContinueWith turns connection errors
        // into false, and the assert gives up after 360 tries, about three minutes.
        for (var tries = 0; !http.GetAsync(KeycloakUrl + "/realms/demo/.well-known/openid-configuration").ContinueWith(t => t.IsCompletedSuccessfully).Result; tries++)
        {
            Assert.True(tries < 360, "the Keycloak stand-in did not start");
            Thread.Sleep(500);
        }

        var bigQuery = Path.Combine(_folder, "bigquery.db");
        // Set before any query, since the BigQuery client reads it on each call.
        Environment.SetEnvironmentVariable("BIGQUERY_STANDIN_DB", bigQuery);
        using var connection = new SqliteConnection($"Data Source={bigQuery}");
        // This is the path BigQueryService builds when a tenant's ProjectId is demo-project and
        // its Dataset is retail.
        connection.Execute("CREATE TABLE `demo-project.retail.transactions` (id INTEGER, store TEXT, amount REAL)");
        // Ids 1 to 101 with amount id + 0.5, so row 1 has 1.5; that is one row more than the 100
        // the tests expect.
        connection.Execute("INSERT INTO `demo-project.retail.transactions` VALUES (@id, @store, @amount)",
            Enumerable.Range(1, 101).Select(i => new { id = i, store = $"store {i}", amount = i + 0.5 }));

        Client = _factory.CreateClient();
        Tenants = _factory.Services.GetRequiredService<IDictionary<string, TenantConfiguration>>();
        Tenants["demo"].Keycloak.ApiUrl = KeycloakUrl;
        // On a fresh database this row gets Id 1, which the dashboard list test expects.
        Database("demo").Execute("INSERT INTO ReportDashboard (Name, DashboardId) VALUES ('Sales', 'transactions')");
    }

    public string KeycloakUrl { get; }

    public HttpClient Client { get; }

    public IDictionary<string, TenantConfiguration> Tenants { get; }

    public IServiceProvider Services => _factory.Services;

    /// <summary>The tenant's database, made from the schema at the first call; the tenant is added if unknown.</summary>
    public SqliteConnection Database(string tenant)
    {
        var file = Path.Combine(_folder, tenant + ".db");
        var connection = new SqliteConnection($"Data Source={file}");
        // SQLite creates the file at the first open, so the schema runs only once per tenant.
        if (!File.Exists(file))
        {
            connection.Execute(_schema);
        }
        // An existing tenant keeps its settings; only its Sql connection string is set.
        Tenants.TryAdd(tenant, new TenantConfiguration());
        Tenants[tenant].ConnectionStrings["Sql"] = connection.ConnectionString;
        return connection;
    }

    public Task<HttpResponseMessage> Login(string? tenant, string username, string password)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/auth/login") { Content = JsonContent.Create(new { username, password }) };
        if (tenant != null)
        {
            request.Headers.Add("X-Tenant-ID", tenant);
        }
        return Client.SendAsync(request);
    }

    public async Task<string> Token(string username, string password) =>
        JObject.Parse(await (await Login("demo", username, password)).Content.ReadAsStringAsync())["data"]!["access_token"]!.ToString();

    public Task<HttpResponseMessage> Get(string url, string? token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = token == null ? null : new("Bearer", token);
        return Client.SendAsync(request);
    }

    public void Dispose()
    {
        _factory.Dispose();
        // Kills the whole tree, since dotnet run starts the server as a child process.
        _keycloak.Kill(entireProcessTree: true);
    }
}
