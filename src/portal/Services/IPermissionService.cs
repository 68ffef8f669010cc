/*
 * Extends the id-only permission service with filtered listing, assignment from one DTO, an
 * employee's effective permissions as strings, and the employees holding a given permission.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IPermissionService : IBaseModelWithOnlyIdService<Permission, PermissionDTO, PermissionCreateDTO, PermissionUpdateDTO, PermissionFilterDTO>
{
    Task<IEnumerable<PermissionDTO>> GetAllAsync(PermissionFilterDTO filter);

    Task<bool> AssignPermissionsAsync(PermissionAssignDTO dto);

    Task<IEnumerable<string>> GetEffectivePermissionsAsync(int employeeId);

    Task<IEnumerable<EmployeeDTO>> GetEmployeesByPermissionAsync(int permissionId);
}
