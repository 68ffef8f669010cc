/*
 * Narrows a Position query by name, active flag, permissions and holder, chaining one Where per
 * given criterion so that all must hold.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Models;

namespace portal.Extensions;

public static class PositionExtension
{
    public static IQueryable<Position> ApplyFilters(
        this IQueryable<Position> query,
        PositionFilterDTO filter)
    {
        if (filter == null) return query;

        

        // Only null skips the name filter; an empty string still adds a Contains that every name
        // satisfies.
        if (filter.Name != null)
        {
            var nameLower = filter.Name.ToLower();
            query = query.Where(p => p.Name.ToLower().Contains(nameLower));
        }

        if (filter.IsActive.HasValue)
        {
            query = query.Where(p => p.IsActive == filter.IsActive.Value);
        }
        // Filter by permission IDs (is array)
        if (filter.PermissionIds != null && filter.PermissionIds.Any())
        {
            // A position matches if any of its permission links has one of the listed ids.
            query = query.Where(p => p.PositionPermissions!
                .Any(pp => filter.PermissionIds.Contains(pp.PermissionId)));
        }

        // Filter by employee ID
        if (filter.EmployeeId.HasValue)
        {
            // Keeps the positions the given employee holds through an EmployeePositions link.
            query = query.Where(p => p.EmployeePositions!
                .Any(ep => ep.EmployeeId == filter.EmployeeId.Value));
        }
        
        return query;
    }
}
