using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using portal.Models;

namespace portal.Authorizations;

/// <summary>
/// The signed-in user must hold the named permission (any case): else 401 when not signed in,
/// 403 when signed in without it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class AuthorizeControllerPolicyAttribute(string permission) : Attribute, IAuthorizationFilter
{
    public string Permission { get; } = permission;

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context.HttpContext.User.Identity?.IsAuthenticated != true)
        {
            context.Result = new UnauthorizedResult();
            return;
        }

        var user = context.HttpContext.RequestServices.GetRequiredService<ICurrentUserContext>();
        if (!user.Permissions.Contains(Permission, StringComparer.OrdinalIgnoreCase))
            context.Result = new ForbidResult();
    }
}
