/*
 * Reads and maintains positions, with their permission and employee links, through the shared
 * ApplicationDbContext. The list reads eager-load both link sets and their targets before mapping
 * to PositionDTO. The paged list maps every row first, then filters and pages the DTOs in memory.
 * A lookup returns the employees holding named positions, in the caller's key order. The
 * assignment methods replace a position's whole employee or permission set and commit removals and
 * additions in one SaveChangesAsync call.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Models;
using portal.Services.Attributes;
using portal.Extensions;
using portal.Enums;
using portal.Db;

namespace portal.Services
{
    public class PositionService : BaseService<Position, PositionDTO, PositionCreateDTO, PositionUpdateDTO, PositionFilterDTO>, IPositionService
    {
        /// <summary>
        /// Same context handed to the base class, kept here for typed access to Positions,
        /// Employees and the link sets.
        /// </summary>
        private readonly ApplicationDbContext _db;
        public PositionService(ApplicationDbContext context, IMapper mapper, ILogger<BaseService<Position, PositionDTO, PositionCreateDTO, PositionUpdateDTO, PositionFilterDTO>> logger) : base(context, mapper, logger)
        {
            _db = context;
        }

        public override async Task<IEnumerable<PositionDTO>> GetAllAsync()
        {
            var positions = await _db.Positions
                .Include(p => p.PositionPermissions)
                    .ThenInclude(pp => pp.Permission)
                .Include(p => p.EmployeePositions)
                    .ThenInclude(ep => ep.Employee)
                .ToListAsync();
            return _mapper.Map<IEnumerable<PositionDTO>>(positions);
        }

        /// <summary>
        /// Matches positions by Name, not by ID, and ignores keys that name no position. Example:
        /// keys [Manager, Clerk], where Manager holds employees 5 and 2 and Clerk holds 2 and 9,
        /// gives 5, 2, 9, because employee 2 keeps its first place.
        /// </summary>
        public async Task<IEnumerable<Employee>> GetAllEmployeesWithThesePositions(List<string> positionKeys)
        {
            if (positionKeys == null || positionKeys.Count == 0)
                return Array.Empty<Employee>();

            // Step 1: Project position → employee IDs per position
            var positionEmployeeGroups = await _db.Positions
                .Where(p => positionKeys.Contains(p.Name))
                .Select(p => new
                {
                    PositionName = p.Name,
                    Employees = p.EmployeePositions.Select(ep => ep.EmployeeId),
                })
                .ToListAsync();

            // Step 2: Order groups by key order, flatten, deduplicate — preserving relative order
            var orderedEmployeeIds = positionEmployeeGroups
                .OrderBy(x => positionKeys.IndexOf(x.PositionName))
                .SelectMany(x => x.Employees)
                .Distinct()
                .ToList();

            // Positions matched but none had employees, so the second query is skipped.
            if (orderedEmployeeIds.Count == 0)
                return Array.Empty<Employee>();

            // Step 3: Load employee entities in the same ordered sequence
            var employees = await _db.Employees
                .Where(e => orderedEmployeeIds.Contains(e.Id))
                .Include(e => e.EmployeePositions)
                    .ThenInclude(ep => ep.Position)
                .ToListAsync();

            // Contains loads the rows in no set order, so they are re-sorted here by each ID's
            // place in the ordered list.
            return employees.OrderBy(e => orderedEmployeeIds.IndexOf(e.Id)).ToList();
        }

        public override async Task<PagedResponse<PositionDTO>> GetAllAsync(PositionFilterDTO filter)
        {
            // A null filter becomes a default one, so the query helpers below always get an
            // object.
            filter ??= new PositionFilterDTO();
            var query = _db.Positions
                .Include(p => p.PositionPermissions)
                    .ThenInclude(pp => pp.Permission)
                .Include(p => p.EmployeePositions)
                    .ThenInclude(ep => ep.Employee);

            // Every position and its links are loaded before any filtering, so filtering and
            // paging act on mapped DTO properties in memory.
            var models = await query.ToListAsync();
            var dtos = _mapper.Map<List<PositionDTO>>(models);
            var queryableDTOs = dtos.AsQueryable()
                .ApplyStandardQueryDTO(filter);
            return await queryableDTOs.ApplyPaginationAsync(filter);
        }

        public async Task<IEnumerable<PositionDTO>> GetActiveAsync()
        {
            var positions = await _db.Positions.Where(p => p.IsActive)
                .Include(p => p.PositionPermissions)
                    .ThenInclude(pp => pp.Permission)
                .Include(p => p.EmployeePositions)
                    .ThenInclude(ep => ep.Employee)
                .OrderBy(p => p.Name)
                .ToListAsync();
            return _mapper.Map<IEnumerable<PositionDTO>>(positions);
        }

        /// <summary>
        /// Sets IsActive to the given value rather than flipping it; false means no position has
        /// this ID.
        /// </summary>
        public async Task<bool> ToggleActiveAsync(int id, bool isActive)
        {
            var position = await _db.Positions.FindAsync(id);
            if (position == null) return false;
            position.IsActive = isActive;
            await _db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> AssignEmployeesToPositionAsync(int id, AssignEmployeesDTO dto)
        {
            var position = await _db.Positions.FindAsync(id);
            if (position == null) return false;

            // Remove existing assignments
            var existingAssignments = _db.EmployeePositions.Where(ep => ep.PositionId == id);
            // RemoveRange only marks the current links for deletion; they are deleted together
            // with the new links in the single SaveChangesAsync below.
            _db.EmployeePositions.RemoveRange(existingAssignments);

            // Add new assignments
            for (int i = 0; i < dto.EmployeeIds.Count; i++)
            {
                var employeeId = dto.EmployeeIds[i];
                // IsPrimary runs parallel to EmployeeIds by index, and a missing entry means not
                // primary. Example: EmployeeIds [3, 7] with IsPrimary [true] makes 3 primary and 7
                // not.
                var isPrimary = dto.IsPrimary.Count > i ? dto.IsPrimary[i] : false;

                var employee = await _db.Employees.FindAsync(employeeId);
                // Unknown employee IDs are skipped silently, and the method still returns true.
                if (employee != null)
                {
                    var assignment = new EmployeePosition
                    {
                        EmployeeId = employeeId,
                        PositionId = id,
                        IsPrimary = isPrimary
                    };
                    _db.EmployeePositions.Add(assignment);
                }
            }

            await _db.SaveChangesAsync();
            return true;
        }

        public async Task<bool> AssignPermissionsToPositionAsync(int id, AssignPermissionDTO dto)
        {
            var position = await _db.Positions.FindAsync(id);
            if (position == null) return false;

            // Remove existing permissions
            var existingPermissions = _db.PositionPermissions.Where(pp => pp.PositionId == id);
            // Same replace-all pattern as for employees: the old permission links are marked for
            // deletion and committed with the new ones.
            _db.PositionPermissions.RemoveRange(existingPermissions);

            // Add new permissions
            foreach (var permissionId in dto.PermissionIds)
            {
                var permission = await _db.Permissions.FindAsync(permissionId);
                // Permission IDs that match no permission are dropped without error.
                if (permission != null)
                {
                    var positionPermission = new PositionPermission
                    {
                        PositionId = id,
                        PermissionId = permissionId
                    };
                    _db.PositionPermissions.Add(positionPermission);
                }
            }

            await _db.SaveChangesAsync();
            return true;
        }
    }
}
