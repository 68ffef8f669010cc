/*
 * Reads the signed-in employee's numeric id from the NameIdentifier claim of the request's user.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Security.Claims;

namespace portal.Extensions
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Lấy employeeId từ User.Claims.
        /// </summary>
        public static int GetEmployeeId(this HttpContext? httpContext)
        {
            var employeeIdClaim = httpContext?.User
                .FindFirst(ClaimTypes.NameIdentifier)?.Value;

            // A null context, a missing claim and an empty value all end in
            // UnauthorizedAccessException. A non-numeric value makes int.Parse throw
            // FormatException instead.
            if (string.IsNullOrEmpty(employeeIdClaim))
            {
                throw new UnauthorizedAccessException("Vui lòng đăng nhập để thực hiện thao tác này.");
            }

            return int.Parse(employeeIdClaim);
        }
    }
}
