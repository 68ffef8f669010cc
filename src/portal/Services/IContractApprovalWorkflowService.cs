/*
 * Extends the shared workflow service contract for contract approvals with node generation from a
 * create DTO and its workflow, node lookup by workflow id, a finalize check, final-document
 * generation and filtered paged listing.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IContractApprovalWorkflowService
    : IBaseWorkflowService<ContractApprovalWorkflow, ContractApprovalWorkflowDTO, ContractApprovalWorkflowCreateDTO, ContractApprovalWorkflowUpdateDTO, ContractApprovalNode, ContractApprovalWorkflowFilterDTO>
{
    Task<List<ContractApprovalNodeDTO>> GenerateNodesAsync(ContractApprovalWorkflowCreateDTO dto, ContractApprovalWorkflow workflow);
    Task<IEnumerable<ContractApprovalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);

    Task<bool> FinalizeIfCompleteAsync(int workflowId);
    /// <summary>
    /// Takes the employee, a list of approver signature entries and one separate final approver,
    /// along with the workflow, and reports success as a bool.
    /// </summary>
    Task<bool> GenerateContractApprovalFinalDocument(Employee employee, List<portal.Helpers.ApproverSignatureInfo> approvers, Employee finalApprover, ContractApprovalWorkflow workflow);

    Task<PagedResponse<ContractApprovalWorkflowDTO>> GetAllAsync(ContractApprovalWorkflowFilterDTO filter);
}
