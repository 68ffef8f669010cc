using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace portal.Controllers;

/// <summary>
/// Base of the API controllers: route from the controller's name, signed-in users only.
/// </summary>
[ApiController]
[Authorize]
[Route("api/[controller]")]
public abstract class ApiControllerBase : ControllerBase
{
}
