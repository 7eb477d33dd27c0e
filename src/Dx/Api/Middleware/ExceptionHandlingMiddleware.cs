/*
 * Wraps the rest of the request pipeline and turns exceptions thrown further down into JSON error
 * responses, with a fixed message for each exception type. Unauthorized access maps to 401, bad
 * requests to 400, not-found to 404 and integration failures to 500. Each of these is written to
 * the logger, recorded through the per-request IErrorService, and then answered. Any other
 * exception becomes a 500 that is also recorded when a current tenant is set. Without a tenant it
 * becomes an unrecorded 400 saying no tenant was identified.
 */
using Dx.Api.Data;
using Dx.Api.Domain.Exceptions;
using Dx.Api.Service;
using Microsoft.AspNetCore.Http;
using Dx.Api.Extensions;
using System.Security.Claims;

namespace Dx.Api.Middleware
{
    public class ExceptionHandlingMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger<ExceptionHandlingMiddleware> _logger;

        public ExceptionHandlingMiddleware(RequestDelegate next, ILogger<ExceptionHandlingMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        /// <summary>
        /// IErrorService is taken as an InvokeAsync parameter rather than a constructor argument
        /// because middleware is built once, while the service is registered as scoped.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, IErrorService errorService)
        {
            try
            {
                await _next(context);
            }
            catch (UnauthorizedAccessException e)
            {
                _logger.LogError(e, e.Message);
                await errorService.LogError($"{context.Request.Method}:{context.Request.Path}", e, GetUserId(context), StatusCodes.Status401Unauthorized);
                await HandleExceptionAsync("You are not authorised to access this resource", context, StatusCodes.Status401Unauthorized);
            }
            catch (BadRequestException e)
            {
                _logger.LogError(e, e.Message);
                await errorService.LogError($"{context.Request.Method}:{context.Request.Path}", e, GetUserId(context), StatusCodes.Status400BadRequest);
                await HandleExceptionAsync("The request is invalid, please provide the correct data", context, StatusCodes.Status400BadRequest);
            }
            catch (NotFoundException e)
            {
                _logger.LogError(e, e.Message);
                await errorService.LogError($"{context.Request.Method}:{context.Request.Path}", e, GetUserId(context), StatusCodes.Status404NotFound);
                await HandleExceptionAsync("The entity requested was not found", context, StatusCodes.Status404NotFound);
            }
            catch (IntegrationException e)
            {
                // Integration failures log the exception's Content instead of its Message and also
                // pass that content to the error service.
                _logger.LogError(e, e.Content);
                await errorService.LogError($"{context.Request.Method}:{context.Request.Path}", e, GetUserId(context), StatusCodes.Status500InternalServerError, e.Content);
                await HandleExceptionAsync("An error occured with a third party, please try again later", context, StatusCodes.Status500InternalServerError);
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                // The catch-all branch depends on TenantContext.CurrentTenant, which
                // TenantContextMiddleware sets earlier in the pipeline; here the response is
                // written before the error is stored.
                if (!string.IsNullOrEmpty(TenantContext.CurrentTenant))
                {
                    await HandleExceptionAsync("An unexpected error occurred. Please try again later.", context, StatusCodes.Status500InternalServerError);
                    await errorService.LogError($"{context.Request.Method}:{context.Request.Path}", e, GetUserId(context), StatusCodes.Status500InternalServerError);
                }
                else
                {
                    // With no tenant the exception is only logged, never passed to the error
                    // service.
                    await HandleExceptionAsync("No tenant could be identified", context, StatusCodes.Status400BadRequest);
                }
            }
        }

        /// <summary>
        /// Returns null unless the user is authenticated; otherwise returns the email claim value
        /// through the Id extension.
        /// </summary>
        private string? GetUserId(HttpContext context)
        {
            string? userId = null;
            if (context.User?.Identity?.IsAuthenticated ?? false)
            {
                userId = context.User.Id();
            }

            return userId;
        }

        /// <summary>
        /// Sets the status and content type and writes a body of the form {StatusCode, Message}.
        /// Setting the status only works if the response has not started yet.
        /// </summary>
        private async Task HandleExceptionAsync(string message, HttpContext context, int statusCode)
        {
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = statusCode;
            var response = new
            {
                StatusCode = statusCode,
                Message = message,
            };

            await context.Response.WriteAsJsonAsync(response);
        }
    }
}
