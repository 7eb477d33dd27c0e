/*
 * An exception that holds just the message passed to it.
 */
namespace Dx.Api.Domain.Exceptions;

public class NotFoundException(string message) : Exception(message);
