/// <summary>
/// Payment request step kinds, declared from CreateForm (0) to Completed (5).
/// </summary>
public enum PaymentRequestStepType
{
    CreateForm,
    ExecutiveApproval,
    ManagerApproval,
    FinanceApproval,
    PaymentProcessing,
    Completed
}
