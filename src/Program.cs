/*
 * Builds and runs the web host. It registers controllers with Newtonsoft JSON and string enums,
 * Swagger, tenant-aware JWT authentication, services, repositories, a CORS policy, and a
 * DevExpress dashboard configurator whose transactions data source is filled from BigQuery. The
 * request pipeline then applies CORS, authentication, authorization, forwarded headers, tenant
 * context and exception handling, in that order, before the dashboard route and controllers.
 * Tenant resolution happens inside authentication, so TenantContextMiddleware can read the tenant
 * stored there.
 */
using Dx.Api.Data;
using Dx.Api.Domain.Configuration.AppSetting;
using Dx.Api.Middleware;
using Dx.Api.Service;
using Dx.Api.Services.BigQuery;
using Dx.Api.Services.User;
using Dx.Api.Startup;
using DevExpress.AspNetCore;
using DevExpress.DashboardWeb;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DevExpress.DashboardAspNetCore;
using Dx.Api.Data.Sql;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // Add services to the container.
        builder.Services.AddControllers().AddNewtonsoftJson(options =>
            options.SerializerSettings.Converters.Add(new StringEnumConverter()));
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen();
        builder.Services.AddHttpContextAccessor();

        // AddTenants reads tenant settings files from the output directory rather than from
        // builder.Configuration.
        builder.Services.AddTenants(builder.Configuration, builder.Environment.ContentRootPath);

        builder.Services.AddServices(builder.Configuration);
        builder.Services.AddSQL();

        // Additional Config for Authorization
        builder.Services.AddAuthorization();

        // Wildcard subdomain origins only match because
        // SetIsOriginAllowedToAllowWildcardSubdomains is set. Credentials are allowed, so origins
        // must be listed explicitly rather than allowing any origin.
        builder.Services.AddCors(p => p.AddPolicy("retailerp", builder =>
        {
            builder.WithOrigins("http://localhost:3000", "https://retailerp.customer.example", "https://retailerp.app.vendor.example", "https://*.retailerp.app.vendor.example")
                .SetIsOriginAllowedToAllowWildcardSubdomains()
                .AllowAnyMethod().AllowCredentials().AllowAnyHeader().WithExposedHeaders("www-authenticate", "Content-Disposition");
        }));

        builder.Services.AddDevExpressControls();
        // The singleton configurator captures the singleton BigQuery service. Each load of
        // TransactionsDataSource blocks on GetTransactions(100) synchronously, because the
        // DataLoading event is not async.
        builder.Services.AddSingleton(serviceProvider => {
            DashboardConfigurator configurator = new DashboardConfigurator();
            configurator.SetDashboardStorage(new DashboardFileStorage("Dashboards"));
            configurator.AllowExecutingCustomSql = false;

            var bigQueryService = serviceProvider.GetRequiredService<IBigQueryService>();
            configurator.DataLoading += (s, e) =>
            {
                if (e.DataSourceName == "TransactionsDataSource")
                {
                    e.Data = bigQueryService.GetTransactions(100).GetAwaiter().GetResult();
                }
            };
            configurator.ConfigureDataConnection += (s, e) =>
            {
            };

            return configurator;
        });


        var app = builder.Build();

        // Configure the HTTP request pipeline.
        if (app.Environment.IsDevelopment())
        {
            // HTTPS redirection runs only in Development.
            app.UseHttpsRedirection();
        }
        app.UseSwagger();
        app.UseSwaggerUI();
        app.UseCors("retailerp");
        app.UseAuthentication();
        app.UseAuthorization();

        // Forwarded headers are applied after authentication, so only later middleware sees the
        // forwarded scheme and host.
        app.UseForwardedHeaders(new ForwardedHeadersOptions
        {
            ForwardedHeaders = ForwardedHeaders.XForwardedProto | ForwardedHeaders.XForwardedHost
        });


        app.UseMiddleware<TenantContextMiddleware>();
        // Registered after authentication and tenant context, so it catches exceptions only from
        // the dashboard route, the controllers and anything later in the pipeline.
        app.UseMiddleware<ExceptionHandlingMiddleware>();

        app.MapDashboardRoute("api/v1/dashboard", "Dashboard");
        app.MapControllers();
        app.Run();
    }
}
