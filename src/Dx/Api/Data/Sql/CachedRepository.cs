using Dx.Api.Domain;
using Microsoft.Extensions.Caching.Memory;

namespace Dx.Api.Data.Sql;

/// <summary>
/// Caches the reads of another repository per tenant for <c>ttl</c>; adding a row drops the tenant's cached read.
/// </summary>
public class CachedRepository<T>(IEntityRepository<T> inner, IMemoryCache cache, TimeSpan ttl) : IEntityRepository<T> where T : Entity
{
    private readonly IEntityRepository<T> _inner = inner;
    private readonly IMemoryCache _cache = cache;
    private readonly TimeSpan _ttl = ttl;

    private static string Key => $"{TenantContext.CurrentTenant}:{typeof(T).Name}";

    public async Task<List<T>> GetAll() =>
        (await _cache.GetOrCreateAsync(Key, entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = _ttl;
            return _inner.GetAll();
        }))!;

    public async Task Add(T entity)
    {
        await _inner.Add(entity);
        _cache.Remove(Key);
    }
}
