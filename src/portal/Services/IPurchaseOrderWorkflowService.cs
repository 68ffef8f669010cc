/*
 * Extends the generic workflow contract for purchase orders. It adds a filtered paged listing,
 * node generation and lookup per workflow, finalization, an unpaged per-employee listing and final
 * document generation. The document method receives every approver, approval date and comment as
 * separate parameters.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;
public interface IPurchaseOrderWorkflowService : IBaseWorkflowService<PurchaseOrderWorkflow, PurchaseOrderWorkflowDTO, PurchaseOrderWorkflowCreateDTO, PurchaseOrderWorkflowUpdateDTO, PurchaseOrderNode, PurchaseOrderFilterDTO>
{
  Task<PagedResponse<PurchaseOrderWorkflowDTO>> GetAllAsync(PurchaseOrderFilterDTO filter);
  Task<List<PurchaseOrderNodeDTO>> GenerateNodesAsync(PurchaseOrderWorkflowCreateDTO dto, PurchaseOrderWorkflow workflow);
  Task<IEnumerable<PurchaseOrderNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
  Task<bool> FinalizeIfCompleteAsync(int workflowId);
  /// <summary>
  /// Takes the employee, then eight approver roles in a fixed order: purchasing manager, site
  /// manager, bidding manager, sales director, accountant, chief of accountant, deputy CEO,
  /// executive. Then come eight nullable approval dates and eight comments in that same order, and
  /// finally the workflow. Arguments of the same type can be swapped without a compile error, so
  /// callers must keep the three groups aligned position by position.
  /// </summary>
  Task<bool> GeneratePurchaseOrderFinalDocument(Employee employee, Employee purchasingManager, Employee siteManager, 
                                                Employee biddingManager, Employee salesDirector, Employee accountant, 
                                                Employee chiefOfAccountant, Employee deputyCeo, Employee executive, 
                                                DateTime? purchasingManagerApprovalDate, DateTime? siteManagerApprovalDate, 
                                                DateTime? biddingManagerApprovalDate, DateTime? salesDirectorApprovalDate, 
                                                DateTime? accountantApprovalDate, DateTime? chiefOfAccountantApprovalDate, 
                                                DateTime? deputyCeoApprovalDate, DateTime? executiveApprovalDate,
                                                string purchasingManagerComment, string siteManagerComment,
                                                string biddingManagerComment, string salesDirectorComment, 
                                                string accountantComment, string chiefOfAccountantComment,
                                                string deputyCeoComment, string executiveComment,
                                                PurchaseOrderWorkflow workflow);
  /// <summary>
  /// Returns a plain list with no paging or filter object, selected only by an employee id.
  /// </summary>
  Task<List<PurchaseOrderWorkflowDTO>> GetAllByEmployeeIdAsync(int id);

  
}
