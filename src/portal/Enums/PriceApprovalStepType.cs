/*
 * Price approval steps: CreateForm (0), OtherApproval (1) and ExecutiveApproval (2).
 */
namespace portal.Enums
{
    public enum PriceApprovalStepType
    {
        CreateForm,
        OtherApproval,
        ExecutiveApproval
    }
}
