/*
 * Explicit values 0 to 2 keep stored numbers stable if members are reordered.
 */
namespace portal.Enums;

public enum ContractApprovalStepType
{
    CreateForm = 0,
    OtherApproval = 1,
    ExecutiveApproval = 2,
}
