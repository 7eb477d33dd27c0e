/*
 * Records a failure as an ErrorLog row through the repository, keeping the exception's message but
 * not its stack trace. The row lands in the current tenant's database.
 */
using Dx.Api.Data.Sql;
using Dx.Api.Domain;

namespace Dx.Api.Service;

public class ErrorService(IEntityRepository<ErrorLog> repository) : IErrorService
{
    private readonly IEntityRepository<ErrorLog> _repository = repository;

    public Task LogError(string endpoint, Exception e, string? userId, int statusCode, string? content = null) =>
        _repository.Add(new ErrorLog
        {
            Endpoint = endpoint,
            Message = e.Message,
            UserId = userId,
            StatusCode = statusCode,
            Content = content,
        });
}
