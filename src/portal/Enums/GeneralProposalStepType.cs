/*
 * Same members as ContractApprovalStepType, with implicit values 0 to 2.
 */
namespace portal.Enums
{
    public enum GeneralProposalStepType
    {
        CreateForm,
        OtherApproval,
        ExecutiveApproval
    }
}
