/*
 * Settings of one tenant. TenantOptions finds a section by its property type, so no two properties
 * may share a type.
 */
using Dx.Api.Domain.Configuration.BigQuery;
using Dx.Api.Domain.Configuration.Keycloak;

namespace Dx.Api.Domain.Configuration.AppSetting;

public class TenantConfiguration
{
    public KeycloakConfiguration Keycloak { get; set; } = new();

    public BigQueryConfiguration BigQuery { get; set; } = new();

    public Dictionary<string, string> ConnectionStrings { get; set; } = [];
}
