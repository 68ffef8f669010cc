/*
 * Declares building a ClaimsPrincipal for an employee, with an optional lifetime.
 */
using portal.Models;
using System.Security.Claims;

namespace portal.Services;

public interface IEmployeeClaimsFactory
{
    Task<ClaimsPrincipal> CreateAsync(Employee employee, TimeSpan? lifetime = null);
}
