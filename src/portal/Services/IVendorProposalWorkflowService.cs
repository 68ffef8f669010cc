/*
 * Extends the generic workflow contract for vendor proposals. It adds a filtered paged listing,
 * node generation and lookup per workflow, finalization, an unpaged per-employee list and document
 * generation.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IVendorProposalWorkflowService : IBaseWorkflowService<VendorProposalWorkflow, VendorProposalWorkflowDTO, CreateVendorProposalWorkflowDTO, UpdateVendorProposalWorkflowDTO, VendorProposalNode, VendorProposalFilterDTO>
{
  Task<PagedResponse<VendorProposalWorkflowDTO>> GetAllAsync(VendorProposalFilterDTO filter);
  Task<List<VendorProposalNodeDTO>> GenerateNodesAsync(CreateVendorProposalWorkflowDTO dto, VendorProposalWorkflow workflow);
  Task<IEnumerable<VendorProposalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
  Task<bool> FinalizeIfCompleteAsync(int workflowId);
  Task<List<VendorProposalWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId);
  /// <summary>
  /// Takes only the workflow entity, with no separate approver arguments, and reports success as a
  /// bool.
  /// </summary>
  Task<bool> GenerateVendorProposalDocumentAsync(VendorProposalWorkflow workflow);
}
