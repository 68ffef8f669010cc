/*
 * Extends base organization-entity CRUD with membership changes: a batch update taking a list of
 * DTOs across entities, and adding or removing employees for one entity id.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IOrganizationEntityService : IBaseService<OrganizationEntity, OrganizationEntityDTO, CreateOrganizationEntityDTO, UpdateOrganizationEntityDTO>
{
    Task<List<OrganizationEntityDTO>> UpdateEmployeeForOrganizationAsync(List<OrganizationEntityUpdateEmployeesDTO> dtos);
    Task<bool> AddEmployeesToOrganizationEntityAsync(int organizationEntityId, AddEmployeesToOrganizationEntityDTO dto);
    Task<bool> RemoveEmployeesFromOrganizationEntityAsync(int organizationEntityId, List<int> employeeIds);
}
