/*
 * Exposes an anonymous POST login endpoint at the controller route plus "/login" that passes the
 * request body to the injected user service and wraps its result in a ResponseModel. No exceptions
 * are caught here.
 */
using Dx.Api.External;
using Dx.Api.External.User;
using Dx.Api.Services.User;
using Dx.Api.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dx.Api.Controllers.V1
{
    [ApiController]
    [Route("[controller]")]
    public class AuthController : ControllerBase
    {
        private readonly IUserService _userService;

        public AuthController(IUserService userService)
        {
            _userService = userService;
        }

        [HttpPost("login")]
        [ProducesResponseType(typeof(ResponseModel<AuthResponseDTO>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(void), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(void), StatusCodes.Status401Unauthorized)]
        [AllowAnonymous]
        public async Task<IActionResult> Login([FromBody] LoginRequest request)
        {
            // Any exception from Login reaches ExceptionHandlingMiddleware, which chooses the
            // status code and message.
            var responseDto = await _userService.Login(request);
            return Ok(new ResponseModel<AuthResponseDTO>(responseDto));
        }
    }
}
