/*
 * Extends the generic CRUD contract for positions. It adds an active-only listing and activation
 * toggling, assignment of employees and permissions to a position by id, and an employee lookup
 * driven by string position keys rather than numeric ids.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IPositionService : IBaseService<Position, PositionDTO, PositionCreateDTO, PositionUpdateDTO, PositionFilterDTO>
{
  /// <summary>
  /// Returns all active Position records.
  /// </summary>
  Task<IEnumerable<PositionDTO>> GetActiveAsync();
  Task<bool> ToggleActiveAsync(int id, bool isActive);
  Task<bool> AssignEmployeesToPositionAsync(int id, AssignEmployeesDTO dto);
  Task<bool> AssignPermissionsToPositionAsync(int id, AssignPermissionDTO dto);
  Task<IEnumerable<Employee>> GetAllEmployeesWithThesePositions(List<string> positionKeys);
  
}
