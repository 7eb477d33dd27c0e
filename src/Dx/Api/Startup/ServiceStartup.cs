/*
 * Registers tenants, JWT authentication, app services, the Keycloak HTTP client and repositories
 * in the DI container. AddTenants scans the output directory for per-tenant appsettings files,
 * layers each tenant's files over the base settings into a TenantConfiguration, and registers the
 * resulting dictionary as a singleton. The same dictionary instance feeds
 * MultiTenantConfigurationManager, which JWT bearer validation uses to find each tenant's OpenID
 * metadata. AddServices adds scoped and singleton services plus a retrying HTTP client. AddSQL
 * adds generic repositories and wraps the ReportDashboard repository in a cache.
 */
using Dx.Api.Data;
using Dx.Api.Data.Api.Keycloak;
using Dx.Api.Data.Sql;
using Dx.Api.Domain;
using Dx.Api.Domain.Configuration.AppSetting;
using Dx.Api.Domain.Configuration.BigQuery;
using Dx.Api.Domain.Configuration.Keycloak;
using Dx.Api.Service;
using Dx.Api.Services.BigQuery;
using Dx.Api.Services.Dashboard;
using Dx.Api.Services.User;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Polly;
using Polly.Extensions.Http;

namespace Dx.Api.Startup
{
    public static class ServiceStartup
    {

        public static void AddTenants(this IServiceCollection services, IConfiguration configuration, string currentRootPath)
        {
            var tenantConfigs = new Dictionary<string, TenantConfiguration>();
            // The environment comes from the ASPNETCORE_ENVIRONMENT variable and defaults to
            // Development when that variable is unset.
            var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Development";

            // Load base config
            var baseConfig = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: true)
                .AddJsonFile($"appsettings.{environment}.json", optional: true)
                .Build();

            // Find all tenant files
            var environments = new[] { environment, Environments.Development, Environments.Staging, Environments.Production };
            // Files are searched beside the running assembly, and the plain appsettings.json is
            // filtered out.
            var tenantFiles = Directory.GetFiles(AppContext.BaseDirectory, "appsettings.*.json").Where(f => !f.EndsWith("appsettings.json")).ToArray();

            // For example, appsettings.north.Production.json splits into appsettings, north and
            // Production, giving Tenant north and EnvironmentPart Production, while
            // appsettings.north.json gives an empty EnvironmentPart. Names like
            // appsettings.Staging.json have an environment name in the tenant slot and are dropped
            // by the Where, so they never become tenants.
            var groups = tenantFiles
                .Select(f => new
                {
                    File = f,
                    Tenant = Path.GetFileNameWithoutExtension(f).Split('.')[1],
                    EnvironmentPart = Path.GetFileNameWithoutExtension(f).Split('.').Skip(2).FirstOrDefault() ?? ""
                })
                .Where(x => !environments.Contains(x.Tenant, StringComparer.OrdinalIgnoreCase))
                .GroupBy(x => x.Tenant);

            foreach (var group in groups)
            {
                var tenantName = group.Key;
                var builder = new ConfigurationBuilder();

                // Each tenant starts from the base settings, so its own files only need to hold
                // the keys that differ.
                builder.AddConfiguration(baseConfig);

                // Prefer non-environment version first
                var baseTenantFile = group.FirstOrDefault(f => string.IsNullOrEmpty(f.EnvironmentPart));
                // ConfigurationBuilder lets later sources win, so an environment-specific tenant
                // file added below overrides keys from this base tenant file.
                if (baseTenantFile != null)
                    builder.AddJsonFile(baseTenantFile.File, optional: true);

                // Then prefer environment-specific one
                var envTenantFile = group.FirstOrDefault(f => f.EnvironmentPart.Equals(environment, StringComparison.OrdinalIgnoreCase));
                if (envTenantFile != null)
                    builder.AddJsonFile(envTenantFile.File, optional: true);

                var finalConfig = builder.Build();
                var tenantConfig = new TenantConfiguration();
                // Bind copies the merged keys onto matching TenantConfiguration properties by
                // name; keys with no matching property are ignored.
                finalConfig.Bind(tenantConfig);

                // Keys keep the casing used in the file name, and the dictionary compares
                // case-sensitively, so a token issuer's last segment must match that casing
                // exactly.
                tenantConfigs[tenantName] = tenantConfig;
            }

            // Singleton store
            services.AddSingleton<IDictionary<string, TenantConfiguration>>(tenantConfigs);

            // With an open generic singleton, each closed TenantOptions<T> resolves to one shared
            // instance per type argument.
            services.AddSingleton(typeof(TenantOptions<>));

            services.AddAuthentication("Bearer")
                .AddJwtBearer(options =>
                {
                    // The handler checks issuer and lifetime itself. Audience is checked in
                    // OnTokenValidated instead, because the expected client ID depends on the
                    // tenant.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateAudience = false,
                        ValidateIssuer = true,
                        ValidateLifetime = true,
                    };

                    options.Events = new JwtBearerEvents
                    {
                        OnMessageReceived = context =>
                        {
                            return Task.CompletedTask;
                        },
                        OnTokenValidated = context =>
                        {
                            var principal = context.Principal;
                            // TenantAudience is stored by MultiTenantConfigurationManager when it
                            // loads the tenant's metadata during this same request.
                            var expectedAudience = context.HttpContext.Items["TenantAudience"]?.ToString();
                            var audiences = principal?.Claims.Where(c => c.Type == "aud").Select(c => c.Value);

                            // The token is rejected if the expected audience is missing, if it has
                            // no aud claims, or if none of its aud values equals the tenant's
                            // client ID.
                            if (expectedAudience == null || audiences == null || !audiences.Contains(expectedAudience))
                            {
                                throw new SecurityTokenInvalidAudienceException("Invalid audience");
                            }
                            return Task.CompletedTask;
                        },
                        OnAuthenticationFailed = context =>
                        {
                            // Log the error
                            Console.WriteLine("JWT validation failed: " + context.Exception?.ToString());
                            context.Fail(context.Exception!);
                            return Task.CompletedTask;
                        },
                        OnChallenge = context => {
                            return Task.CompletedTask;
                        }
                    };

                    // The JWT handler asks this manager for signing metadata on each validation.
                    // GetRequiredService throws if no IHttpContextAccessor is registered; Program
                    // registers one.
                    options.ConfigurationManager = new MultiTenantConfigurationManager(tenantConfigs, services.BuildServiceProvider()
                            .GetRequiredService<IHttpContextAccessor>()
                    );
                });

        }

        public static void AddServices(this IServiceCollection services, IConfiguration configuration) 
        {
            // Register app services
            services.AddScoped<IErrorService, ErrorService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IDashboardService, DashboardService>();
            services.AddSingleton<IBigQueryService, BigQueryService>();

            //Http
            services.AddHttpClient<IKeycloakClient, KeycloakClient>()
                .AddPolicyHandler(GetRetryPolicy());
        }

        /// <summary>
        /// Retries network errors, 5xx and 408 responses up to 6 times, waiting 2^attempt seconds
        /// between tries: 2, 4, 8, 16, 32 and 64. A request that keeps failing therefore waits 126
        /// seconds before the last result is returned.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(
                    retryCount: 6, // More retries
                    sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) // Exponential backoff: 2s, 4s, 8s, etc.
                );
        }
          
        public static void AddSQL(this IServiceCollection services) 
        {
            services.AddMemoryCache();

            // The concrete open generic is registered so AddCachedRepository can resolve the
            // uncached inner repository directly.
            services.AddScoped(typeof(EntityRepository<>));
            services.AddScoped(typeof(IEntityRepository<>), typeof(EntityRepository<>));
            // The closed IEntityRepository<ReportDashboard> registration takes precedence over the
            // open generic, so that entity gets the cached wrapper.
            services.AddCachedRepository<ReportDashboard>(TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Each scope wraps its own inner repository, but AddMemoryCache registers the cache as a
        /// singleton, so cached entries are shared across requests until the TTL expires.
        /// </summary>
        private static IServiceCollection AddCachedRepository<T>(this IServiceCollection services, TimeSpan ttl) where T : Entity =>
            services.AddScoped<IEntityRepository<T>>(sp =>
            {
                var inner = sp.GetRequiredService<EntityRepository<T>>();
                var cache = sp.GetRequiredService<IMemoryCache>();
                return new CachedRepository<T>(inner, cache, ttl);
            });
    }
}
