/*
 * Manages groups, their employee memberships and their permission links on top of the generic base
 * service. Reads use eager loading so the mapper can fill member and permission data into the
 * DTOs. Create and update run inside an explicit database transaction. The group row is saved
 * first so its generated Id can serve as the foreign key on membership rows, then memberships are
 * written and the transaction committed; on an exception it is rolled back and the exception
 * rethrown. The two assign methods replace a group's whole membership or permission set in a
 * single save, and return false when the group id is unknown.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Db;
using portal.Models;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace portal.Services
{
    public class GroupService : BaseService<Group, GroupDTO, GroupCreateDTO, GroupUpdateDTO>, IGroupService
    {
        public GroupService(ApplicationDbContext context, IMapper mapper, ILogger<GroupService> logger) : base(context, mapper, logger) { }


        /// <summary>
        /// Loads every group with its members' employees and its permission links' permissions, so
        /// the list carries more data than GetByIdAsync, which includes only memberships.
        /// </summary>
        public override async Task<IEnumerable<GroupDTO>> GetAllAsync()
        {
            // Eager load members and permissions for mapping
            var groups = await _context.Groups
                .Include(g => g.EmployeeGroups)
                    .ThenInclude(eg => eg.Employee)
                .Include(g => g.CompanyGroupPermissions)
                    .ThenInclude(cgp => cgp.Permission)
                .ToListAsync();
            return _mapper.Map<IEnumerable<GroupDTO>>(groups);
        }

        public override async Task<GroupDTO?> GetByIdAsync(int id)
        {
            // Eager load the EmployeeGroups and Employee navigation for mapping
            var entity = await _context.Groups
                .Include(g => g.EmployeeGroups)
                    .ThenInclude(eg => eg.Employee)
                .FirstOrDefaultAsync(g => g.Id == id);
            if (entity == null) return null;
            return _mapper.Map<GroupDTO>(entity);
        }

        public async Task<IEnumerable<GroupDTO>> GetGroupsByEmployeeAsync(int employeeId)
        {
            // The filter on memberships runs inside the query, so only groups where the employee
            // has a row are returned; each returned group still carries all of its members, not
            // just this employee.
            var groups = await _context.Groups
                .Include(g => g.EmployeeGroups)
                    .ThenInclude(eg => eg.Employee)
                .Where(g => g.EmployeeGroups.Any(eg => eg.EmployeeId == employeeId))
                .ToListAsync();
            return _mapper.Map<IEnumerable<GroupDTO>>(groups);
        }

        public override async Task<GroupDTO> CreateAsync(GroupCreateDTO dto)
        {
            // The DTO is logged as JSON before any database work, so the request is recorded even
            // if the insert fails.
            _logger.LogInformation($"Tạo Group mới: {JsonSerializer.Serialize(dto)}");
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var group = _mapper.Map<Group>(dto);
                _context.Groups.Add(group);
                await _context.SaveChangesAsync(); // Save to get group.Id

                var memberships = new List<EmployeeGroup>();
                if (dto.EmployeeGroups != null && dto.EmployeeGroups.Any())
                {
                    // Each input entry becomes one row keyed by the new group's Id; duplicate
                    // employee ids in the input are not merged here.
                    memberships = dto.EmployeeGroups.Select(eg => new EmployeeGroup
                    {
                        EmployeeId = eg.EmployeeId,
                        GroupId = group.Id,
                        IsAdmin = eg.IsAdmin
                    }).ToList();
                }
                group.EmployeeGroups = memberships;
                _context.EmployeeGroups.AddRange(memberships);
                _context.Groups.Update(group); // Update navigation property
                await _context.SaveChangesAsync();
                // The commit happens only after both saves succeed; on any exception the catch
                // rolls back, so neither the group row nor its memberships remain.
                await transaction.CommitAsync();
                return _mapper.Map<GroupDTO>(group);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                _logger.LogError(ex, "Lỗi khi tạo Group với memberships");
                throw;
            }
        }

        /// <summary>
        /// Membership reconciliation runs only when the DTO supplies a list: a null list leaves
        /// memberships untouched, while an empty list removes them all.
        /// </summary>
        public override async Task<GroupDTO?> UpdateAsync(int id, GroupUpdateDTO dto)
        {
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var group = await _context.Groups
                    .Include(g => g.EmployeeGroups)
                    .FirstOrDefaultAsync(g => g.Id == id);
                // An unknown id returns null before anything is written, and the transaction is
                // disposed without a commit.
                if (group == null) return null;
                _logger.LogInformation($"Cập nhật Group {id}: {JsonSerializer.Serialize(dto)}");
                _mapper.Map(dto, group);
                _context.Groups.Update(group);
                await _context.SaveChangesAsync();
                // Update memberships if EmployeeGroups is not null
                if (dto.EmployeeGroups != null)
                {
                    var existing = group.EmployeeGroups.ToList();
                    // Example: with existing members 1, 2 and 3 and a DTO listing 2 and 4, members
                    // 1 and 3 are removed here, member 2 is updated below and member 4 is added.
                    var toRemove = existing
                        .Where(e => !dto.EmployeeGroups.Any(i => i.EmployeeId == e.EmployeeId))
                        .ToList();
                    if (toRemove.Any())
                    {
                        _context.EmployeeGroups.RemoveRange(toRemove);
                        await _context.SaveChangesAsync();
                    }

                    foreach (var egDto in dto.EmployeeGroups)
                    {
                        var membership = existing.FirstOrDefault(e => e.EmployeeId == egDto.EmployeeId);
                        if (membership != null)
                        {
                            // A null IsAdmin in the DTO keeps the stored flag, while for a new
                            // member below it defaults to false.
                            membership.IsAdmin = egDto.IsAdmin ?? membership.IsAdmin;
                            _context.EmployeeGroups.Update(membership);
                        }
                        else
                        {
                            // A null EmployeeId becomes 0 through GetValueOrDefault.
                            var newMembership = new EmployeeGroup
                            {
                                EmployeeId = egDto.EmployeeId.GetValueOrDefault(),
                                GroupId = group.Id,
                                IsAdmin = egDto.IsAdmin ?? false
                            };
                            _context.EmployeeGroups.Add(newMembership);
                        }
                    }
                    await _context.SaveChangesAsync();
                }
                await transaction.CommitAsync();
                return _mapper.Map<GroupDTO>(group);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                _logger.LogError(ex, "Lỗi khi cập nhật Group với memberships");
                throw;
            }
        }

        /// <summary>
        /// Replaces all memberships of the group with the given employee ids; the removal of old
        /// rows and the insertion of new ones are both written by the single SaveChangesAsync at
        /// the end.
        /// </summary>
        public async Task<bool> AssignEmployeesToGroupAsync(int id, AssignEmployeesIntoGroupDTO dto)
        {
            var group = await _context.Groups.FindAsync(id);
            if (group == null) return false;

            var existing = _context.EmployeeGroups.Where(eg => eg.GroupId == id);
            _context.EmployeeGroups.RemoveRange(existing);

            for (int i = 0; i < dto.EmployeeIds.Count; i++)
            {
                // IsAdmin is paired with EmployeeIds by index and falls back to false when that
                // list is null or shorter; for example, ids 5, 6, 7 with flags [true] make 5 an
                // admin and 6 and 7 plain members.
                var employeeGroup = new EmployeeGroup
                {
                    EmployeeId = dto.EmployeeIds[i],
                    GroupId = id,
                    IsAdmin = dto.IsAdmin != null && i < dto.IsAdmin.Count ? dto.IsAdmin[i] : false
                };
                _context.EmployeeGroups.Add(employeeGroup);
            }
            await _context.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Follows the same replace-all pattern as AssignEmployeesToGroupAsync, but for
        /// GroupPermission rows; an empty PermissionIds list leaves the group with no permissions.
        /// </summary>
        public async Task<bool> AssignPermissionsToGroupAsync(int id, AssignPermissionsIntoGroupDTO dto)
        {
            var group = await _context.Groups.FindAsync(id);
            if (group == null) return false;

            var existing = _context.GroupPermissions.Where(gp => gp.GroupId == id);
            _context.GroupPermissions.RemoveRange(existing);


            for (int i = 0; i < dto.PermissionIds.Count; i++)
            {
                var groupPermission = new GroupPermission
                {
                    PermissionId = dto.PermissionIds[i],
                    GroupId = id
                };
                _context.GroupPermissions.Add(groupPermission);
            }
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
