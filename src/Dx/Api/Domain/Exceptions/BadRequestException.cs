/*
 * An exception that carries only the message it is given.
 */
namespace Dx.Api.Domain.Exceptions;

public class BadRequestException(string message) : Exception(message);
