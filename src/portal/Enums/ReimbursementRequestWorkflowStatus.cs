/*
 * Reimbursement workflow states, Draft (0) through Cancelled (7), in declared order.
 */
namespace portal.Enums {
  public enum ReimbursementRequestWorkflowStatus {
    Draft,
    Pending,
    Onwaiting,
    Approved,
    Rejected,
    Posted,
    Closed,
    Cancelled
  }
}
