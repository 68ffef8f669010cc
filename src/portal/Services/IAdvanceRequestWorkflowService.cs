/*
 * Extends the shared workflow service for advance requests with node handling and a final document
 * step. Nodes are generated from a create DTO together with its workflow and read back by workflow
 * id. Completion is checked per workflow id. The final document takes the requester, up to four
 * approvers with their matching approval dates, and the workflow.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IAdvanceRequestWorkflowService : IBaseWorkflowService<AdvanceRequestWorkflow,
  AdvanceRequestWorkflowDTO, AdvanceRequestWorkflowCreateDTO, AdvanceRequestWorkflowUpdateDTO,
  AdvanceRequestWorkflowNode, AdvanceRequestFilterDTO> {
  Task<List<AdvanceRequestWorkflowNodeDTO>> GenerateNodesAsync(AdvanceRequestWorkflowCreateDTO dto,
    AdvanceRequestWorkflow workflow);
  Task<IEnumerable<AdvanceRequestWorkflowNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
  Task<bool> FinalizeIfCompleteAsync(int workflowId);
  Task<bool> GenerateAdvanceRequestFinalDocument(
    Employee employee,
    Employee? supervisor,
    Employee? costControl,
    Employee? chiefAccountant,
    Employee? executive,
    DateTime? supervisorApprovalDate,
    DateTime? costControlApprovalDate,
    DateTime? chiefAccountantApprovalDate,
    DateTime? executiveApprovalDate,
    AdvanceRequestWorkflow workflow
  );
  Task<List<AdvanceRequestWorkflowDTO>> GetAllByEmployeeIdAsync(int id);
}
