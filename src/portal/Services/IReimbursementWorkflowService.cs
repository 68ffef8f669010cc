/*
 * Extends the generic workflow contract for reimbursement requests with node generation, node
 * lookup per workflow, finalization and final document generation.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;
  public interface IReimbursementWorkflowService : IBaseWorkflowService<ReimbursementRequestWorkflow, ReimbursementRequestWorkflowDTO, ReimbursementRequestWorkflowCreateDTO, ReimbursementRequestWorkflowUpdateDTO, ReimbursementRequestWorkflowNode, ReimbursementRequestFilterDTO>
  {
    Task<List<ReimbursementRequestWorkflowNodeDTO>> GenerateNodesAsync(ReimbursementRequestWorkflowCreateDTO dto, ReimbursementRequestWorkflow workflow);
    Task<IEnumerable<ReimbursementRequestWorkflowNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
    Task<bool> FinalizeIfCompleteAsync(int workflowId);
    /// <summary>
    /// Takes the employee and four approvers in the order supervisor, cost control, chief
    /// accountant, executive. Then come one nullable approval date per approver in that same order,
    /// and then the workflow. It reports success as a bool.
    /// </summary>
    Task<bool> GenerateReimbursementRequestFinalDocument(Employee employee, Employee supervisor, Employee costControl, Employee chiefAccountant, Employee executive, DateTime? supervisorApprovalDate, DateTime? costControlApprovalDate, DateTime? chiefAccountantApprovalDate, DateTime? executiveApprovalDate, ReimbursementRequestWorkflow workflow);
  }
