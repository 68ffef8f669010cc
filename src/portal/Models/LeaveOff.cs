using portal.Enums;

namespace portal.Models
{
    /// <summary>
    /// The last run of a system job, one row per job name.
    /// </summary>
    public class SystemJobHistory
    {
        public int Id { get; set; }
        public string JobName { get; set; } = string.Empty;
        public DateTime LastRunAt { get; set; }
    }

    /// <summary>
    /// One change to an employee's annual leave balance.
    /// </summary>
    public class AnnualLeaveTransaction
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public LeaveTransactionType Type { get; set; }
        public double Amount { get; set; }
        public string? Notes { get; set; }
        public string? CreatedBy { get; set; }
    }
}
