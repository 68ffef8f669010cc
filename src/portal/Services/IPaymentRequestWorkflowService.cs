/*
 * Declares the payment-request counterpart of the contract-approval contract over the shared
 * workflow service: filtered paged listing, node generation and lookup, a finalize check,
 * final-document generation and an unpaged list by employee id.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IPaymentRequestWorkflowService
    : IBaseWorkflowService<PaymentRequestWorkflow, PaymentRequestWorkflowDTO, PaymentRequestWorkflowCreateDTO, PaymentRequestWorkflowUpdateDTO, PaymentRequestNode, PaymentRequestWorkflowFilterDTO>
{
    Task<PagedResponse<PaymentRequestWorkflowDTO>> GetAllAsync(PaymentRequestWorkflowFilterDTO filter);

    Task<List<PaymentRequestNodeDTO>> GenerateNodesAsync(PaymentRequestWorkflowCreateDTO dto, PaymentRequestWorkflow workflow);
    Task<IEnumerable<PaymentRequestNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId);
    Task<bool> FinalizeIfCompleteAsync(int workflowId);

    /// <summary>
    /// Takes a single approver and a position string, where the contract-approval version takes a
    /// list of approver signatures and a final approver.
    /// </summary>
    Task<bool> GeneratePaymentRequestFinalDocument(Employee employee, Employee approver, PaymentRequestWorkflow workflow, string approverPosition);
    Task<List<PaymentRequestWorkflowDTO>> GetAllByEmployeeIdAsync(int id);
}
