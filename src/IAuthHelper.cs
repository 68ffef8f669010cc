/*
 * Signs an employee into or out of an HttpContext, with an optional lifetime.
 */
using Microsoft.AspNetCore.Http;
using portal.Models;

public interface IAuthHelper {
    Task SignInAsync(HttpContext httpContext, Employee employee, TimeSpan? lifetime = null);
    Task SignOutAsync(HttpContext httpContext);
}
