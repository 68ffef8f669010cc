/*
 * Extends the generic workflow contract for price approvals. It adds node generation from a create
 * DTO, node lookup per workflow, finalization, building the final document and a filtered paged
 * listing.
 */
using portal.DTOs;
using portal.Helpers;
using portal.Models;

namespace portal.Services;

public interface IPriceApprovalWorkflowService : IBaseWorkflowService<PriceApprovalWorkflow, PriceApprovalWorkflowDTO, PriceApprovalWorkflowCreateDTO, PriceApprovalWorkflowUpdateDTO, PriceApprovalNode, PriceApprovalWorkflowFilterDTO>
{
  Task<List<PriceApprovalNodeDTO>> GenerateNodesAsync(PriceApprovalWorkflowCreateDTO dto, PriceApprovalWorkflow workflow);
  Task<IEnumerable<PriceApprovalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
  Task<bool> FinalizeIfCompleteAsync(int workflowId);
  /// <summary>
  /// Takes an employee, signature details for a list of approvers, a separate final approver and
  /// the workflow, and reports success as a bool rather than returning the document.
  /// </summary>
  Task<bool> GeneratePriceApprovalFinalDocument(Employee employee, List<ApproverSignatureInfo> approvers, Employee finalApprover, PriceApprovalWorkflow workflow);
  Task<PagedResponse<PriceApprovalWorkflowDTO>> GetAllAsync(PriceApprovalWorkflowFilterDTO filter);
}
