/*
 * Dashboard payload grouping leave-request nodes, this month's birthdays and pending vehicle
 * bookings, with counts set apart from list lengths.
 */
using portal.Models;

public class DashboardInfoDTO
{
    /// <summary>
    /// Starts null, unlike the other lists.
    /// </summary>
    public List<LeaveRequestNode> leaveRequestNodeUnresolve { get; set; }
    public List<Employee> EmployeesBirthdayAtMonth { get; set; } = new List<Employee>();
    public List<BookVehicle> PendingBookVehicle { get; set; } = new List<BookVehicle>();
    public int EmployeesBirthdayCount { get; set; }
    public int PendingLeaveRequestCount { get; set; }
    public int PendingBookVehicleCount { get; set; }
}
