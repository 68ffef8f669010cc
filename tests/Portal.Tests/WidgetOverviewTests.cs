/*
 * Checks the dashboard: the overview answer for each widget type and the per-user widget
 * configuration. The tests seed rows straight into the database with WithDb and keep to 6xx
 * employees. Ids drops rows from other tests. Local builds times on the server's local day, so
 * seeded gate passes and leave requests land in the overview's yesterday, today and tomorrow
 * buckets. Some tests empty whole tables first so that exact counts hold.
 */
using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using portal.Enums;
using portal.Models;

namespace Portal.Tests;

[Collection("portal")]
public class WidgetOverviewTests(PortalFactory factory)
{
    private const string Url = "/api/dashboard";

    /// <summary>
    /// Sends the widget type as its integer value.
    /// </summary>
    private Task<JsonElement> Overview(HttpClient client, WidgetType type) => client.GetJson($"{Url}/get-widgets?type={(int)type}");

    /// <summary>
    /// The ids of this class's employees (6xx) in a list, other tests' rows left aside.
    /// </summary>
    private static IEnumerable<int> Ids(JsonElement list, string idName = "employeesId") =>
        list.EnumerateArray().Select(e => e.GetProperty(idName).GetInt32()).Where(id => id is >= 600 and < 700);

    /// <summary>
    /// hour o'clock on the server's local day, shifted by days, as the overview's working-hours window reads it.
    /// </summary>
    private static DateTimeOffset Local(int days, int hour) =>
        new DateTimeOffset(DateTime.Now.Date.AddDays(days).AddHours(hour), DateTimeOffset.Now.Offset).ToUniversalTime();

    [Fact]
    public async Task The_overview_answers_per_type_and_the_configuration_is_read_and_updated()
    {
        await factory.AddEmployees(601);
        var client = factory.ClientFor(601);
        // An InUse vehicle should appear among the overview's vehicles in use.
        await client.PostJson("/api/vehicles", new { name = "Truck 601", licensePlate = "61C-601", seats = 3, status = VehicleStatus.InUse });

        var vehicles = await Overview(client, WidgetType.BookVehicle);
        Assert.Equal(((int)WidgetType.BookVehicle, "Book Vehicle Overview"), (vehicles.GetProperty("type").GetInt32(), vehicles.GetProperty("title").GetString()));
        Assert.Contains("Truck 601", vehicles.GetProperty("data").GetProperty("usingVehicles").EnumerateArray().Select(v => v.GetProperty("name").GetString()));

        // The first read creates a configuration with types 1 to 4; the second read returns the
        // same row id, so no second row is made.
        var created = await client.GetJson($"{Url}/get-widget-configuration?userId=601");
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "type1", "type2", "type3", "type4" }.Select(t => created.GetProperty(t).GetInt32()));
        Assert.Equal(created.GetProperty("id").GetInt32(), (await client.GetJson($"{Url}/get-widget-configuration?userId=601")).GetProperty("id").GetInt32());

        // Values travel in the query string with an empty body, and the row id stays the same.
        var updated = await client.PostJson($"{Url}/update-widget-configuration?userId=601&type1=6&type2=5&type3=0&type4=0", new { });
        Assert.Equal((created.GetProperty("id").GetInt32(), 6, 5, 0), (updated.GetProperty("id").GetInt32(),
            updated.GetProperty("type1").GetInt32(), updated.GetProperty("type2").GetInt32(), updated.GetProperty("type4").GetInt32()));
        Assert.Equal(6, (await client.GetJson($"{Url}/get-widget-configuration?userId=601")).GetProperty("type1").GetInt32());
        // Another employee can't update 601's configuration; the read after it shows the value
        // unchanged.
        Assert.Equal(HttpStatusCode.Forbidden, (await factory.ClientFor(602).PostAsync($"{Url}/update-widget-configuration?userId=601&type1=1&type2=0&type3=0&type4=0", null)).StatusCode);
        Assert.Equal(6, (await client.GetJson($"{Url}/get-widget-configuration?userId=601")).GetProperty("type1").GetInt32());
    }

    [Fact]
    public async Task An_update_refuses_a_repeated_type_but_none_and_creates_the_row_when_there_is_none()
    {
        await factory.AddEmployees(611);
        var client = factory.ClientFor(611);

        // Type 2 appears twice and is refused with the uniqueness message.
        var repeated = await client.PostAsync($"{Url}/update-widget-configuration?userId=611&type1=2&type2=3&type3=2&type4=0", null);
        Assert.Equal(HttpStatusCode.BadRequest, repeated.StatusCode);
        Assert.Equal("Widget types must be unique except 'None'.", (await repeated.Read()).GetProperty("message").GetString());

        // Three zeros (None) are allowed together, and the update creates the row when there is
        // none.
        var created = await client.PostJson($"{Url}/update-widget-configuration?userId=611&type1=0&type2=3&type3=0&type4=0", new { });
        Assert.Equal((0, 3), (created.GetProperty("type1").GetInt32(), created.GetProperty("type2").GetInt32()));
        Assert.Equal(3, (await client.GetJson($"{Url}/get-widget-configuration?userId=611")).GetProperty("type2").GetInt32());
    }

    [Fact]
    public async Task Each_widget_type_answers_with_its_rows()
    {
        await factory.AddEmployees(621, 622, 623, 624);
        var roomsTotal = await factory.WithDb(async db =>
        {
            // Empties these tables so the counts below see only this test's rows.
            await db.GatePassWorkflows.ExecuteDeleteAsync();
            await db.LeaveRequestWorkflows.ExecuteDeleteAsync();
            await db.BookMeetingRooms.ExecuteDeleteAsync();
            // 621 is active, 622 active on probation, 623 on sick leave and 624 on maternity
            // leave.
            db.Set<EmployeeCompanyInfo>().AddRange(
                new EmployeeCompanyInfo { EmployeeId = 621, EmploymentStatus = EmploymentStatus.Active },
                new EmployeeCompanyInfo { EmployeeId = 622, EmploymentStatus = EmploymentStatus.Active, IsOnProbation = true },
                new EmployeeCompanyInfo { EmployeeId = 623, EmploymentStatus = EmploymentStatus.SickLeave },
                new EmployeeCompanyInfo { EmployeeId = 624, EmploymentStatus = EmploymentStatus.MaternityLeave });
            // Approved gate pass from 09:00 to 10:00 local on the given day: one yesterday, one
            // today, one tomorrow.
            GatePassWorkflow Pass(string id, int day) =>
                new() { MainId = id, Status = GeneralWorkflowStatusType.Approved, SenderId = 621, GatePassStartTime = Local(day, 9), GatePassEndTime = Local(day, 10) };
            db.GatePassWorkflows.AddRange(Pass("GP-Y", -1), Pass("GP-T", 0), Pass("GP-U", 1));
            // Pending leave starting at hour (09:00 by default) on the given local day.
            LeaveRequestWorkflow Leave(int employee, int day, int hour = 9) =>
                new() { EmployeeId = employee, Status = GeneralWorkflowStatusType.Pending, StartDate = Local(day, hour) };
            // 624 also has a request today at 18:00; the counts below (1, 2, 1) leave it out of
            // today's bucket.
            db.LeaveRequestWorkflows.AddRange(Leave(621, -1), Leave(622, 0), Leave(623, 0), Leave(624, 1), Leave(624, 0, 18));
            var room = new MeetingRoom { Name = "Overview room", Location = "Hall", Seats = 10 };
            db.MeetingRooms.Add(room);
            // Saved first so room.Id is set before the bookings refer to it.
            await db.SaveChangesAsync();
            var now = DateTimeOffset.UtcNow;
            BookMeetingRoom Book(DateTimeOffset start, DateTimeOffset end, BookMeetingRoomStatus status = BookMeetingRoomStatus.Approved) =>
                new() { RoomId = room.Id, OrganizerId = 621, StartUtc = start, EndUtc = end, Status = status };
            // One booking is running now, one is in two days and one, in three days, is cancelled.
            db.BookMeetingRooms.AddRange(Book(now.AddMinutes(-30), now.AddMinutes(30)), Book(now.AddDays(2), now.AddDays(2).AddHours(1)),
                Book(now.AddDays(3), now.AddDays(3).AddHours(1), BookMeetingRoomStatus.Cancelled));
            await db.SaveChangesAsync();
            // Counts every room, other tests' rooms included, for the available-rooms check.
            return await db.MeetingRooms.CountAsync();
        });
        var client = factory.ClientFor(621);

        var gatePasses = (await Overview(client, WidgetType.HRMGatePassDetail)).GetProperty("data");
        Assert.Equal(("GP-Y", "GP-T", "GP-U"), (gatePasses.GetProperty("yesterdayGatePasses")[0].GetProperty("mainId").GetString(),
            gatePasses.GetProperty("todayGatePasses")[0].GetProperty("mainId").GetString(), gatePasses.GetProperty("upcomingGatePasses")[0].GetProperty("mainId").GetString()));
        Assert.Equal(621, gatePasses.GetProperty("todayGatePasses")[0].GetProperty("sender").GetProperty("id").GetInt32());

        var employees = (await Overview(client, WidgetType.HRMEmployeeDetail)).GetProperty("data");
        // The total counts every employee in the database, not only this class's.
        Assert.Equal(await factory.WithDb(db => db.Employees.CountAsync()), employees.GetProperty("totalEmployees").GetInt32());
        // Official employees are the active ones, the one on probation included; sick and
        // maternity leave count as on leave.
        Assert.Equal(new[] { 621, 622 }, Ids(employees.GetProperty("officialEmployeesList")).Order());
        Assert.Equal(new[] { 622 }, Ids(employees.GetProperty("probationaryEmployeesList")));
        Assert.Equal(new[] { 623, 624 }, Ids(employees.GetProperty("employeesOnLeaveList")).Order());
        Assert.Equal("Last622 Mid First622", employees.GetProperty("probationaryEmployeesList").EnumerateArray().Single(e => e.GetProperty("employeesId").GetInt32() == 622).GetProperty("fullName").GetString());

        var leaves = (await Overview(client, WidgetType.HRMLeavingDetail)).GetProperty("data");
        Assert.Equal((1, 2, 1), (leaves.GetProperty("yesterdayLeaveRequests").GetInt32(), leaves.GetProperty("todayLeaveRequests").GetInt32(), leaves.GetProperty("tomorrowLeaveRequests").GetInt32()));
        Assert.Equal(new[] { 622, 623 }, Ids(leaves.GetProperty("todayLeaveRequestWorkflows"), "employeeId").Order());

        var rooms = (await Overview(client, WidgetType.BookMeetingRoom)).GetProperty("data");
        // One room is booked right now, so the available rooms are the total less one.
        Assert.Equal((1, 2, 1, roomsTotal - 1), (rooms.GetProperty("ongoingBookings").GetInt32(), rooms.GetProperty("upcomingBookings").GetInt32(),
            rooms.GetProperty("cancelledBookings").GetInt32(), rooms.GetProperty("avaibleRooms").GetInt32()));
        // Only this test's bookings remain after the clear, so the first recent booking is in the
        // seeded room.
        Assert.Equal("Overview room", rooms.GetProperty("recentBookings")[0].GetProperty("room").GetProperty("name").GetString());

        // Type None answers with a fixed title and null data.
        var unknown = await Overview(client, WidgetType.None);
        Assert.Equal(("Unknown Widget Type", JsonValueKind.Null), (unknown.GetProperty("title").GetString(), unknown.GetProperty("data").ValueKind));
    }

    [Fact]
    public async Task The_birthday_widget_gives_the_age_and_the_days_until_the_birthday()
    {
        var today = DateTime.Today;
        var days = DateTime.DaysInMonth(today.Year, today.Month);
        var born = new Dictionary<int, DateTime> { [632] = today.AddYears(-30) };
        // Birthdays of yesterday and tomorrow are seeded only while they fall in the current
        // month, since the widget covers this month.
        if (today.Day > 1) born[631] = today.AddDays(-1).AddYears(-40);
        if (today.Day < days) born[633] = today.AddDays(1).AddYears(-25);
        await factory.AddEmployees(born.Keys.ToArray());
        await factory.WithDb(async db =>
        {
            // Marks the dates as Utc without shifting their clock value.
            db.Set<EmployeePersonalInfo>().AddRange(born.Select(b => new EmployeePersonalInfo { EmployeeId = b.Key, DateOfBirth = DateTime.SpecifyKind(b.Value, DateTimeKind.Utc) }));
            await db.SaveChangesAsync();
        });

        var data = (await Overview(factory.ClientFor(632), WidgetType.EmployeesBirthdayAtMonth)).GetProperty("data").EnumerateArray()
            .ToDictionary(b => b.GetProperty("employees").GetProperty("employeesId").GetInt32(), b => (b.GetProperty("age").GetInt32(), b.GetProperty("daysUntilBirthday").GetInt32()));

        // A birthday today gives age 30 and 0 days to wait.
        Assert.Equal((30, 0), data[632]);
        if (born.ContainsKey(631))
            Assert.Equal((40, (today.AddDays(-1).AddYears(1) - today).Days), data[631]);
        if (born.ContainsKey(633))
            Assert.Equal((24, 1), data[633]);
    }
}
