/*
 * Builds dashboard widget data and manages each user's choice of four dashboard widgets, all
 * through one Entity Framework context. GetWidgetOverview branches on the requested widget type,
 * runs the queries for that widget only, and wraps the results in a response carrying a title and
 * a type-specific Data object. Time windows for the HR widgets are local working hours (8:00 to
 * 17:00) converted to UTC before querying. GetWidgetConfiguation reads a user's layout and creates
 * and saves a default one on first access. UpdateWidgetConfiguation validates a new layout, then
 * overwrites or inserts it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.Enums;
using portal.Models;

namespace portal.Services
{
    public class DashboardServices : IDashboardServices
    {
        private readonly ApplicationDbContext _ctx;
        private readonly IMapper _mapper;

        public DashboardServices(ApplicationDbContext ctx, IMapper mapper)
        {
            _ctx = ctx;
            _mapper = mapper;
        }

        /// <summary>
        /// The caller gets back the type it asked for in every case, so it can tell which concrete
        /// Data shape to expect.
        /// </summary>
        public async Task<WidgetOverviewResponse> GetWidgetOverview(WidgetType type)
        {

            var result = new WidgetOverviewResponse { Type = type };
            if (type == WidgetType.HRMGatePassDetail)
            {
                // Today's window runs from 8:00 to 17:00 local time, using the machine's current
                // offset, and is converted to UTC before comparing it with stored timestamps.
                var startOfRange = new DateTimeOffset(DateTime.Now.Date.AddHours(8), DateTimeOffset.Now.Offset).ToUniversalTime();
                var endOfRange = (new DateTimeOffset(DateTime.Now.Date.AddHours(17), DateTimeOffset.Now.Offset)).ToUniversalTime();
                // Only passes that lie wholly inside the window count: one starting at 7:30 or
                // ending at 17:30 is left out of today's list.
                var todayGatePasses = await _ctx.GatePassWorkflows
                    .Where(gpw => gpw.GatePassStartTime >= startOfRange && gpw.GatePassEndTime <= endOfRange)
                    .Include(gpw => gpw.Sender)
                    .ToListAsync();
                var yesterdayGatePasses = await _ctx.GatePassWorkflows
                    .Where(gpw => gpw.GatePassStartTime >= startOfRange.AddDays(-1) && gpw.GatePassEndTime <= endOfRange.AddDays(-1))
                    .Include(gpw => gpw.Sender)
                    .ToListAsync();
                // Upcoming means starting after 17:00 today, so it also includes passes from later
                // days.
                var upcomingGatePasses = await _ctx.GatePassWorkflows
                    .Where(gpw => gpw.GatePassStartTime > endOfRange)
                    .Include(gpw => gpw.Sender)
                    .ToListAsync();
                result.Title = "HRM Gate Pass Information";
                result.Data = new WidgetHRMGatePassResponse
                {
                    todayGatePasses = todayGatePasses,
                    yesterdayGatePasses = yesterdayGatePasses,
                    upcomingGatePasses = upcomingGatePasses
                };
            }
            else if (type == WidgetType.HRMEmployeeDetail)
            {
                // Total is counted over all employees with no status filter, so it can exceed the
                // sum of the three categories below.
                var TotalEmployees = await _ctx.Employees
                    .Include(e => e.PersonalInfo)
                    .ProjectTo<EmployeesInfo>(_mapper.ConfigurationProvider)
                    .CountAsync();
                // Each category is loaded as a full list, and its count is taken from the list in
                // memory rather than by a separate count query.
                var OfficialEmployees = await _ctx.Employees
                    .Include(e => e.CompanyInfo)
                    .Where(e => e.CompanyInfo != null && e.CompanyInfo.EmploymentStatus == EmploymentStatus.Active)
                    .ProjectTo<EmployeesInfo>(_mapper.ConfigurationProvider)
                    .ToListAsync();
                // Probation is checked separately from employment status, so an active employee on
                // probation appears in both this list and the official list.
                var ProbationaryEmployees = await _ctx.Employees
                    .Include(e => e.CompanyInfo)
                    .Where(e => e.CompanyInfo != null && e.CompanyInfo.IsOnProbation == true)
                    .ProjectTo<EmployeesInfo>(_mapper.ConfigurationProvider)
                    .ToListAsync();
                var EmployeesOnLeave = await _ctx.Employees
                    .Include(e => e.CompanyInfo)
                    .Where(e => e.CompanyInfo != null && (e.CompanyInfo.EmploymentStatus == EmploymentStatus.SickLeave || e.CompanyInfo.EmploymentStatus == EmploymentStatus.MaternityLeave))
                    .ProjectTo<EmployeesInfo>(_mapper.ConfigurationProvider)
                    .ToListAsync();
                result.Title = "HRM Detailed Information";
                result.Data = new WidgetHRMDetailResponse
                {
                    TotalEmployees = TotalEmployees,
                    OfficialEmployees = OfficialEmployees.Count,
                    OfficialEmployeesList = OfficialEmployees,
                    ProbationaryEmployees = ProbationaryEmployees.Count,
                    ProbationaryEmployeesList = ProbationaryEmployees,
                    EmployeesOnLeave = EmployeesOnLeave.Count,
                    EmployeesOnLeaveList = EmployeesOnLeave,
                };
            }
            else if (type == WidgetType.HRMLeavingDetail)
            {
                var startOfRange = new DateTimeOffset(DateTime.Now.Date.AddHours(8), DateTimeOffset.Now.Offset).ToUniversalTime();
                var endOfRange = (new DateTimeOffset(DateTime.Now.Date.AddHours(17), DateTimeOffset.Now.Offset)).ToUniversalTime();
                var pendingLeaveRequests = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.Status == GeneralWorkflowStatusType.Pending)
                    .Include(lrw => lrw.Employee)
                    .ToListAsync();
                // Each day's window is shifted whole days from today's, and a request is matched
                // only on its StartDate falling in [8:00, 17:00) local. A leave spanning several
                // days shows only on its start day. Counts and lists are separate queries over the
                // same filter.
                var yesterdayLeaveRequests = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange.AddDays(-1) && lrw.StartDate < endOfRange.AddDays(-1))
                    .CountAsync();
                var yesterdayLeaveRequestWorkflows = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange.AddDays(-1) && lrw.StartDate < endOfRange.AddDays(-1))
                    .Include(lrw => lrw.Employee)
                    .ToListAsync();
                var todayLeaveRequests = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange && lrw.StartDate < endOfRange)
                    .CountAsync();
                var todayLeaveRequestWorkflows = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange && lrw.StartDate < endOfRange)
                    .Include(lrw => lrw.Employee)
                    .ToListAsync();
                var tomorrowLeaveRequests = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange.AddDays(1) && lrw.StartDate < endOfRange.AddDays(1))
                    .CountAsync();
                var tomorrowLeaveRequestWorkflows = await _ctx.LeaveRequestWorkflows
                    .Where(lrw => lrw.StartDate >= startOfRange.AddDays(1) && lrw.StartDate < endOfRange.AddDays(1))
                    .Include(lrw => lrw.Employee)
                    .ToListAsync();
                result.Title = "HRM infomation";
                result.Data = new WidgetHRMResponse
                {
                    YesterdayLeaveRequests = yesterdayLeaveRequests,
                    YesterdayLeaveRequestWorkflows = yesterdayLeaveRequestWorkflows,
                    TodayLeaveRequests = todayLeaveRequests,
                    TodayLeaveRequestWorkflows = todayLeaveRequestWorkflows,
                    TomorrowLeaveRequests = tomorrowLeaveRequests,
                    TomorrowLeaveRequestWorkflows = tomorrowLeaveRequestWorkflows
                };
            }
            else if (type == WidgetType.EmployeesBirthdayAtMonth)
            {
                // Birthdays are worked out on the local calendar date, with the time of day
                // stripped.
                var today = DateTime.Today;

                // Only the birth month is matched, so the day of month may already be past.
                var birthdayEmployees = await _ctx.Employees
                    .Include(e => e.PersonalInfo)
                    .Where(e => e.PersonalInfo.DateOfBirth.Month == today.Month)
                    .ToListAsync();

                result.Title = "Employees Birthday This Month";

                foreach (var emp in birthdayEmployees)
                {
                    // The day is clamped to the month's length so a 29 February birthday becomes
                    // 28 February in a non-leap year instead of throwing.
                    var next = new DateTime(today.Year, emp.PersonalInfo.DateOfBirth.Month, Math.Min(emp.PersonalInfo.DateOfBirth.Day, DateTime.DaysInMonth(today.Year, emp.PersonalInfo.DateOfBirth.Month)));

                    // Since the month is the current month, this only moves birthdays from earlier
                    // days of this month to next year. For example, born on the 5th and today is
                    // the 20th gives next year's 5th, roughly 350 days away.
                    if (next < today)
                        next = next.AddYears(1);

                    // Age is the year difference, minus one if this year's birthday has not come
                    // yet. Born on the 25th of this month 34 years ago, with today the 20th: age
                    // starts at 34, today minus 34 years is the 20th of the birth month, the birth
                    // date is later, so the age is 33.
                    int age = today.Year - emp.PersonalInfo.DateOfBirth.Year;
                    if (emp.PersonalInfo.DateOfBirth > today.AddYears(-age)) age--;

                    // This is zero on the birthday itself, because next equals today.
                    var daysLeft = (next - today).Days;

                    var birthday = new WidgetBirthdayResponse
                    {
                        Employees = _mapper.Map<EmployeesInfo>(emp),
                        Age = age,
                        DaysUntilBirthday = daysLeft,
                        NextBirthday = next
                    };

                    // Data becomes a list only when the first match is found. With no matching
                    // employees it keeps the value the new response started with.
                    if (result.Data == null)
                        result.Data = new List<WidgetBirthdayResponse>();

                    ((List<WidgetBirthdayResponse>)result.Data).Add(birthday);
                }
            }
            else if (type == WidgetType.BookMeetingRoom)
            {
                var rooms = await _ctx.MeetingRooms.ToListAsync();

                // The UTC calendar day is used here, which can differ from the local day near
                // midnight.
                var TodayTotalBookings = await _ctx.BookMeetingRooms.Where(bmr => bmr.StartUtc.Date == DateTimeOffset.UtcNow.Date).CountAsync();
                // This query is left unexecuted so it can be reused. The count and the
                // distinct-room figure below each run it against the database separately, each
                // with its own current time.
                var ongoing = _ctx.BookMeetingRooms.Where(bmr => bmr.Status != BookMeetingRoomStatus.Cancelled && bmr.StartUtc <= DateTimeOffset.UtcNow && bmr.EndUtc >= DateTimeOffset.UtcNow);
                var OngoingBookings = await ongoing.CountAsync();
                // Upcoming is not filtered by status, so cancelled future bookings are included
                // here as well as in the cancelled count.
                var UpcomingBookings = await _ctx.BookMeetingRooms.Where(bmr => bmr.StartUtc > DateTimeOffset.UtcNow).CountAsync();
                var CancelledBookings = await _ctx.BookMeetingRooms.Where(bmr => bmr.Status == BookMeetingRoomStatus.Cancelled).CountAsync();
                // A room in use by several ongoing bookings counts once.
                var AvaibleRooms = rooms.Count - await ongoing.Select(bmr => bmr.RoomId).Distinct().CountAsync();

                // These are the five bookings with the latest start times of any status, which may
                // include future ones.
                var RecentBookings = await _ctx.BookMeetingRooms
                    .Include(bmr => bmr.Room)
                    .Include(bmr => bmr.Organizer)
                    .OrderByDescending(bmr => bmr.StartUtc)
                    .Take(5)
                    .ToListAsync();
                result.Title = "Book Meeting Room Overview";
                result.Data = new WidgetBookMeetingRoomResponse
                {
                    TodayTotalBookings = TodayTotalBookings,
                    UpcomingBookings = UpcomingBookings,
                    OngoingBookings = OngoingBookings,
                    CancelledBookings = CancelledBookings,
                    AvaibleRooms = AvaibleRooms,
                    RecentBookings = RecentBookings
                };
            }
            else if (type == WidgetType.BookVehicle)
            {
                // In-use and available are counted by status, and in-use vehicles are also loaded
                // as a list by a separate query with the same filter.
                var TotalVehicles = await _ctx.Vehicles.CountAsync();
                var VehiclesInUse = await _ctx.Vehicles.Where(v => v.Status == VehicleStatus.InUse).CountAsync();
                var VehiclesAvailable = await _ctx.Vehicles.Where(v => v.Status == VehicleStatus.Available).CountAsync();
                var UsingVehicles = await _ctx.Vehicles.Where(v => v.Status == VehicleStatus.InUse).ToListAsync();
                result.Title = "Book Vehicle Overview";
                result.Data = new WidgetVehicleResponse
                {
                    TotalVehicles = TotalVehicles,
                    VehiclesInUse = VehiclesInUse,
                    VehiclesAvailable = VehiclesAvailable,
                    UsingVehicles = UsingVehicles
                };
            }
            else
            {
                // Any type without a branch, such as None, yields a response with this title and
                // no data.
                result.Title = "Unknown Widget Type";
                result.Data = null;
            }

            return result;
        }

        // Widget Configuation

        public async Task<WidgetConfiguation> GetWidgetConfiguation(string userId)
        {
            // The first row for the user is used, and the lookup is by exact user id.
            var config = await _ctx.WidgetConfiguations.FirstOrDefaultAsync(wc => wc.UserId == userId);
            if (config == null)
            {
                // The default layout is saved immediately so later calls find it instead of
                // building a new default each time.
                var newConfig = new WidgetConfiguation
                {
                    UserId = userId,
                    type1 = WidgetType.HRMLeavingDetail,
                    type2 = WidgetType.HRMGatePassDetail,
                    type3 = WidgetType.HRMEmployeeDetail,
                    type4 = WidgetType.EmployeesBirthdayAtMonth
                };
                _ctx.WidgetConfiguations.Add(newConfig);
                await _ctx.SaveChangesAsync();
                return newConfig;
            }
            return config;
        }

        /// <summary>
        /// The work is synchronous, and the result is wrapped in a completed task to fit the
        /// asynchronous interface.
        /// </summary>
        public Task<WidgetConfiguation> UpdateWidgetConfiguation(string userId, WidgetType type1, WidgetType type2, WidgetType type3, WidgetType type4)
        {
            var widgets = new[] { type1, type2, type3, type4 };
            // Several slots may be None to leave them empty, but a real widget type may appear
            // only once. (A, None, None, B) passes, while (A, A, None, B) has 3 non-None entries
            // but only 2 distinct ones and throws.
            var nonNoneTypes = widgets.Where(t => t != WidgetType.None);
            if (nonNoneTypes.Count() != nonNoneTypes.Distinct().Count())
            {
                // Validation comes before any database access, so a rejected layout leaves the
                // stored one unchanged.
                throw new ArgumentException("Widget types must be unique except 'None'.");
            }
            // Updating and creating both replace all four slots, so the stored layout always
            // equals exactly the four arguments.
            var config = _ctx.WidgetConfiguations.FirstOrDefault(wc => wc.UserId == userId);
            if (config != null)
            {

                config.type1 = type1;
                config.type2 = type2;
                config.type3 = type3;
                config.type4 = type4;

                _ctx.WidgetConfiguations.Update(config);
                _ctx.SaveChanges();
                return Task.FromResult(config);
            }
            else
            {
                var newConfig = new WidgetConfiguation
                {
                    UserId = userId,

                    type1 = type1,
                    type2 = type2,
                    type3 = type3,
                    type4 = type4
                };
                _ctx.WidgetConfiguations.Add(newConfig);
                _ctx.SaveChanges();
                return Task.FromResult(newConfig);
            }
        }
    }
}
