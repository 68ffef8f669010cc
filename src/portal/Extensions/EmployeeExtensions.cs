/*
 * Formats an employee's name as last, middle, then first name, separated by single spaces; a null
 * employee gives an empty string.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Models;

namespace portal.Extensions;

public static class EmployeeExtensions
{
    public static string GetDisplayName(this Employee employee)
    {
        if (employee == null) return string.Empty;
        return $"{employee.LastName} {employee.MiddleName} {employee.FirstName}";
    }
}
