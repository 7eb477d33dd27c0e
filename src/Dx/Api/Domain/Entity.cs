/*
 * Base of stored rows; EntityRepository leaves Id out of inserts.
 */
namespace Dx.Api.Domain;

public abstract class Entity
{
    public int Id { get; set; }
}
