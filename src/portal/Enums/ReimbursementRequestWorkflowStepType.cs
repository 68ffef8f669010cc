/*
 * Reimbursement approval steps in declared order, CreateForm (0) through ReimbursementProcessing
 * (6).
 */
namespace portal.Enums
{
    public enum ReimbursementRequestWorkflowStepType
    {
        CreateForm,
        SupervisorApproval,
        CostControlApproval,
        AccountantApproval,
        ChiefOfAccountantApproval,
        ExecutiveApproval,
        ReimbursementProcessing,
    }
}
