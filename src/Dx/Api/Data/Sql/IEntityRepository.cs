/*
 * Contract for reading every row of an entity type and adding one.
 */
using Dx.Api.Domain;

namespace Dx.Api.Data.Sql;

public interface IEntityRepository<T> where T : Entity
{
    Task<List<T>> GetAll();

    Task Add(T entity);
}
