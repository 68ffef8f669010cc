/*
 * Adds workflow-level delete and update to the base CRUD contract, constrained to workflow models,
 * DTOs and nodes; UpdateWorkflowAsync reports only success, while UpdateAsync returns a DTO.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IBaseWorkflowService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TNodeModel, TFilterDTO>
  : IBaseService<TModel,
  TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO>
  where TModel : BaseWorkflow
  where TReadDTO : BaseWorkflowDTO
  where TCreateDTO : BaseWorkflowCreateDTO
  where TUpdateDTO : BaseWorkflowUpdateDTO
  where TNodeModel : BaseWorkflowNode
  where TFilterDTO : BaseFilterDTO {

    Task<bool> DeleteWorkflowAsync(int id);
    Task<bool> UpdateWorkflowAsync(int id, TUpdateDTO dto);
}
