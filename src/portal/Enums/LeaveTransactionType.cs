/*
 * Kinds of leave balance change; Accrual is 0, SystemAdjustment is 4.
 */
namespace portal.Enums
{
    public enum LeaveTransactionType
    {
        Accrual,
        Reset,
        ManualAdjustment,
        Usage,
        SystemAdjustment
    }
}
