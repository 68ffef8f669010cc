/*
 * Response shapes for dashboard widgets covering birthdays, headcounts, gate passes, daily leave
 * requests, room bookings and vehicles. Employees appear as the slim EmployeesInfo that the
 * DashboardEmployeeInfo profile fills from Employee.
 */
using portal.Models;
using portal.Enums;

/// <summary>
/// Age, DaysUntilBirthday and NextBirthday are plain stored values, and nothing here keeps them
/// consistent with each other.
/// </summary>
public class WidgetBirthdayResponse
{
    public EmployeesInfo Employees { get; set; }
    public int Age { get; set; }
    public int DaysUntilBirthday { get; set; }
    public DateTime NextBirthday { get; set; }
}

public class WidgetHRMDetailResponse
{
    /// <summary>
    /// Counts are independent of the list lengths below, and the lists start empty, so an unfilled
    /// response has empty lists, not null.
    /// </summary>
    public int TotalEmployees { get; set; }
    public int OfficialEmployees { get; set; }
    public int ProbationaryEmployees { get; set; }
    public int EmployeesOnLeave { get; set; }
    public List<EmployeesInfo> OfficialEmployeesList { get; set; } = new List<EmployeesInfo>();
    public List<EmployeesInfo> ProbationaryEmployeesList { get; set; } = new List<EmployeesInfo>();
    public List<EmployeesInfo> EmployeesOnLeaveList { get; set; } = new List<EmployeesInfo>();
}

public class EmployeesInfo
{
    public int EmployeesId { get; set; }
    public string FullName { get; set; }
}

public class WidgetHRMGatePassResponse
{
    /// <summary>
    /// These three lists have no initializer and stay null until assigned.
    /// </summary>
    public List<GatePassWorkflow> todayGatePasses { get; set; }
    public List<GatePassWorkflow> yesterdayGatePasses { get; set; }
    public List<GatePassWorkflow> upcomingGatePasses { get; set; }
}

public class WidgetHRMResponse
{
    public int YesterdayLeaveRequests { get; set; }
    public List<LeaveRequestWorkflow> YesterdayLeaveRequestWorkflows { get; set; }
    public int TodayLeaveRequests { get; set; }
    public List<LeaveRequestWorkflow> TodayLeaveRequestWorkflows { get; set; }
    public int TomorrowLeaveRequests { get; set; }
    public List<LeaveRequestWorkflow> TomorrowLeaveRequestWorkflows { get; set; }
}

public class WidgetBookMeetingRoomResponse
{
    public int TodayTotalBookings { get; set; }
    public int UpcomingBookings { get; set; }
    public int OngoingBookings { get; set; }
    public int CancelledBookings { get; set; }
    public int AvaibleRooms { get; set; }
    /// <summary>
    /// Starts as an empty List, so callers can add without a null check.
    /// </summary>
    public ICollection<BookMeetingRoom> RecentBookings { get; set; } = new List<BookMeetingRoom>();

}

public class WidgetOverviewResponse
{
    public WidgetType Type { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Typed as object, so any payload fits, and readers must know its shape from Type.
    /// </summary>
    public object Data { get; set; }
    /// <summary>
    /// Set to local time when the object is constructed, not when Data changes.
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.Now;
}

public class WidgetVehicleResponse
{
    public int TotalVehicles { get; set; }
    public int VehiclesInUse { get; set; }
    public int VehiclesAvailable { get; set; }
    public ICollection<Vehicle> UsingVehicles { get; set; } = new List<Vehicle>();
}
