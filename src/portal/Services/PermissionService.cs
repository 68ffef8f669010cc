/*
 * Reads permissions and manages how they are granted, either to groups through GroupPermission
 * rows or to positions through PositionPermission rows. An employee's effective permissions are
 * the union of both paths: those of every group the employee belongs to and those of the
 * employee's position. Assignment replaces a group's or a position's whole permission set. The
 * lookup by permission walks the same two paths in reverse to find active employees.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Db;
using portal.Models;
using Microsoft.Extensions.Logging;

namespace portal.Services
{
    public class PermissionService : BaseModelWithOnlyIdService<Permission, PermissionDTO, PermissionCreateDTO, PermissionUpdateDTO, PermissionFilterDTO>, IPermissionService
    {
        public PermissionService(ApplicationDbContext context, IMapper mapper, ILogger<PermissionService> logger) : base(context, mapper, logger) { }

        /// <summary>
        /// Returns every permission with its group and position links, sorted by Resource and then
        /// by Action.
        /// </summary>
        public async Task<IEnumerable<PermissionDTO>> GetAllAsync(PermissionFilterDTO filter)
        {
            var query = _dbSet
                .Include(p => p.GroupPermissions)
                .Include(p => p.PositionPermissions)
                .OrderBy(p => p.Resource)
                .ThenBy(p => p.Action)
                .AsQueryable();

            var permissions = await query.ToListAsync();
            return _mapper.Map<IEnumerable<PermissionDTO>>(permissions);
        }

        public async Task<bool> AssignPermissionsAsync(PermissionAssignDTO dto)
        {
            // At least one target is required; when both GroupId and PositionId are set, both
            // receive the same permission list.
            if (dto.GroupId == null && dto.PositionId == null)
                throw new ArgumentException("Either GroupId or PositionId must be provided.");

            if (dto.GroupId != null)
            {
                // Existing links are loaded and removed before the new ones are added, so the
                // result is a full replacement; for example, a group holding permissions 1 and 2
                // that is given ids [2, 3] ends with 2 and 3, and an empty list clears it.
                var existing = await _context.GroupPermissions.Where(gp => gp.GroupId == dto.GroupId).ToListAsync();
                _context.GroupPermissions.RemoveRange(existing);
                if (dto.PermissionIds.Any())
                {
                    var newRelations = dto.PermissionIds.Select(pid => new GroupPermission
                    {
                        GroupId = dto.GroupId.Value,
                        PermissionId = pid
                    });
                    await _context.GroupPermissions.AddRangeAsync(newRelations);
                }
            }

            if (dto.PositionId != null)
            {
                var existing = await _context.PositionPermissions.Where(pp => pp.PositionId == dto.PositionId).ToListAsync();
                _context.PositionPermissions.RemoveRange(existing);
                if (dto.PermissionIds.Any())
                {
                    var newRelations = dto.PermissionIds.Select(pid => new PositionPermission
                    {
                        PositionId = dto.PositionId.Value,
                        PermissionId = pid
                    });
                    await _context.PositionPermissions.AddRangeAsync(newRelations);
                }
            }
            // One save writes the removals and additions for both the group and the position
            // together.
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// The position query keeps a link when its PositionId appears among the links of the
        /// employee's position, which selects that position's permissions; an employee without a
        /// position gets none from this path. Example: groups granting codes A and B and a position
        /// granting B and C give A, B and C, since each query is distinct and Union also drops
        /// repeats.
        /// </summary>
        public async Task<IEnumerable<string>> GetEffectivePermissionsAsync(int employeeId)
        {
            // Gather permissions via group memberships
            var groupPermissions = await _context.GroupPermissions
                .Include(gp => gp.Permission)
                .Include(gp => gp.Group)
                .ThenInclude(g => g.EmployeeGroups)
                .Where(gp => gp.Group.EmployeeGroups.Any(eg => eg.EmployeeId == employeeId))
                .Select(gp => gp.Permission.Code)
                .Distinct()
                .ToListAsync();

            // Gather permissions via positions
            var positionPermissions = await _context.PositionPermissions
                .Include(pp => pp.Permission)
                .Include(pp => pp.Position)
                .Where(pp => _context.Employees.Any(e => e.Id == employeeId && e.Position != null && e.Position.PositionPermissions.Any(x => x.PositionId == pp.PositionId)))
                .Select(pp => pp.Permission.Code)
                .Distinct()
                .ToListAsync();

            // Combine both sets
            return groupPermissions.Union(positionPermissions).ToList();
        }

        /// <summary>
        /// Only active employees are returned, found either through a group that holds the
        /// permission or through a position that holds it; each result is projected to an
        /// EmployeeDTO that carries only the position's name.
        /// </summary>
        public async Task<IEnumerable<EmployeeDTO>> GetEmployeesByPermissionAsync(int permissionId)
        {
            // Collect employees through group memberships
            var groupEmployees = await _context.Employees
                .Include(e => e.Position)
                .Include(e => e.EmployeeGroups)
                    .ThenInclude(eg => eg.Group)
                        .ThenInclude(g => g.GroupPermissions)
                            .ThenInclude(gp => gp.Permission)
                .Where(e => e.IsActive &&
                            e.EmployeeGroups.Any(eg =>
                                eg.Group.GroupPermissions.Any(gp => gp.PermissionId == permissionId)))
                .ToListAsync();

            // Collect employees through position permissions
            var positionEmployees = await _context.Employees
                .Include(e => e.Position)!
                        .ThenInclude(g => g.PositionPermissions)
                .Where(e => e.IsActive && e.Position != null && e.Position.PositionPermissions.Any(gp => gp.PermissionId == permissionId))
                .ToListAsync();

            // Combine distinct employees
            var allEmployees = groupEmployees
                .Union(positionEmployees)
                .Select(e => new EmployeeDTO
                {
                    Id = e.Id,
                    FirstName = e.FirstName,
                    LastName = e.LastName,
                    Position = e.Position?.Name,
                    IsHead = e.IsHead,
                    IsActive = e.IsActive,
                })
                .Distinct()
                .ToList();

            return allEmployees;
        }
    }
}
