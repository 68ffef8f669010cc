/*
 * Extends base group CRUD with listing an employee's groups and assigning employees or permissions
 * to a group by id, each assignment returning a bool.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IGroupService : IBaseService<Group, GroupDTO, GroupCreateDTO, GroupUpdateDTO>
{
    Task<IEnumerable<GroupDTO>> GetGroupsByEmployeeAsync(int employeeId);
    Task<bool> AssignEmployeesToGroupAsync(int id, AssignEmployeesIntoGroupDTO dto);
    Task<bool> AssignPermissionsToGroupAsync(int id, AssignPermissionsIntoGroupDTO dto);
}
