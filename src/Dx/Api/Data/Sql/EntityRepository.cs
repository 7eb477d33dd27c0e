/*
 * Reads and inserts rows with Dapper over SQLite. The table is named after the type, and each call
 * opens a connection from the current tenant's "Sql" connection string.
 */
using Dapper;
using Dx.Api.Domain;
using Dx.Api.Domain.Configuration.AppSetting;
using Microsoft.Data.Sqlite;

namespace Dx.Api.Data.Sql;

/// <summary>
/// Rows of <typeparamref name="T"/> in the table of the same name, in the current tenant's database.
/// </summary>
public class EntityRepository<T>(TenantOptions<Dictionary<string, string>> connectionStrings) : IEntityRepository<T> where T : Entity
{
    private static readonly string[] _columns = typeof(T).GetProperties().Select(p => p.Name).Where(n => n != nameof(Entity.Id)).ToArray();
    private readonly TenantOptions<Dictionary<string, string>> _connectionStrings = connectionStrings;

    public async Task<List<T>> GetAll()
    {
        using var connection = new SqliteConnection(_connectionStrings.Value["Sql"]);
        return (await connection.QueryAsync<T>($"SELECT * FROM {typeof(T).Name}")).ToList();
    }

    public async Task Add(T entity)
    {
        using var connection = new SqliteConnection(_connectionStrings.Value["Sql"]);
        // For ReportDashboard this runs INSERT INTO ReportDashboard (Name, DashboardId) VALUES
        // (@Name, @DashboardId), filled from the entity's properties.
        await connection.ExecuteAsync(
            $"INSERT INTO {typeof(T).Name} ({string.Join(", ", _columns)}) VALUES ({string.Join(", ", _columns.Select(c => "@" + c))})",
            entity);
    }
}
