/*
 * Wraps any payload under Data, which tests read as the JSON "data" field.
 */
namespace Dx.Api.External;

public class ResponseModel<T>(T data)
{
    public T Data { get; set; } = data;
}
