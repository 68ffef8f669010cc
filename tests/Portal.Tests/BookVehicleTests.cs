/*
 * Drives the vehicle-booking HTTP API end to end on the shared test host. Each test seeds its own
 * employees and signs in clients as them, some with the assign-all permission. It registers a
 * vehicle, then posts bookings and checks the JSON the endpoints send back. The tests cover CRUD
 * with passenger de-duplication, overlap and slot checks, and the moves from pending to approved,
 * rejected or cancelled with their HR and registrant rules. They also cover masking of private
 * trips. Every test keeps to its own 4xx employee ids and 60A plates and filters by its own
 * vehicle, so other tests' rows stay out of its assertions.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using portal.DTOs;
using portal.Enums;
using portal.Services;

namespace Portal.Tests;

/// <summary>
/// Joins the "portal" collection, so this class shares the single PortalFactory, and its database,
/// with the other test classes; xUnit runs the classes of one collection one after another.
/// </summary>
[Collection("portal")]
public class BookVehicleTests(PortalFactory factory)
{
    /// <summary>
    /// Employee id that acts as HR; approvals and rejections made through its client pass only when
    /// that client also carries the assign-all permission.
    /// </summary>
    private const int Hr = 4;
    private const string Url = "/api/BookVehicles";

    /// <summary>
    /// Reads the numeric "id" of a returned booking or vehicle; throws if the property is missing.
    /// </summary>
    private static int Id(JsonElement e) => e.GetProperty("id").GetInt32();

    /// <summary>
    /// Today's UTC midnight, shifted by days, plus hour: Day(2, 8) is 08:00 UTC two days ahead. The
    /// Kind stays Utc, so the value compares directly with a UTC-normalised response.
    /// </summary>
    private static DateTime Day(int days, int hour) => DateTime.UtcNow.Date.AddDays(days).AddHours(hour);

    /// <summary>
    /// Creates a seven-seat vehicle named after its plate; PostJson fails the test unless the call
    /// succeeds, and the new id is returned.
    /// </summary>
    private async Task<int> NewVehicle(HttpClient client, string plate) =>
        Id(await client.PostJson("/api/vehicles", new { name = "Car " + plate, licensePlate = plate, seats = 7 }));

    /// <summary>
    /// Request body with fixed locations, reason, note and one guest, typed as a round trip;
    /// passengers default to an empty list.
    /// </summary>
    private static object Booking(int registrant, int vehicle, DateTime start, DateTime end, bool isPrivate = false, int[]? passengers = null) => new
    {
        registrantUserId = registrant, vehicleId = vehicle, startDate = start, endDate = end, isPrivate,
        departureLocation = "Office", arrivalLocation = "Airport", reason = "Meet the client", note = "Two bags",
        guests = new[] { "Mr. Guest" }, employeeIds = passengers ?? Array.Empty<int>(), type = BookVehicleType.RoundTrip,
    };

    /// <summary>
    /// Pairs the status code with the refusal text so a test can compare both in one tuple.
    /// </summary>
    private static async Task<(HttpStatusCode, string?)> Refusal(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        // A body starting with "{" is read for its "message" property; any other body, the empty
        // one included, is taken as the message whole.
        var message = body.StartsWith("{") ? JsonDocument.Parse(body).RootElement.GetProperty("message").GetString() : body;
        return (response.StatusCode, message);
    }

    [Fact]
    public async Task A_booking_is_created_with_passengers_listed_read_updated_and_deleted()
    {
        // AddEmployees skips ids that already exist, so repeating it is harmless.
        await factory.AddEmployees(401, 402, 403);
        var client = factory.ClientFor(401);
        var vehicle = await NewVehicle(client, "60A-401");

        // Passenger 402 is listed twice; the check below expects 402 and 403 once each, so
        // duplicates are dropped on create.
        var created = await client.PostJson(Url, Booking(401, vehicle, Day(2, 8), Day(2, 10), passengers: new[] { 402, 403, 402 }));
        var mainId = created.GetProperty("mainId").GetString()!;
        Assert.StartsWith("ĐX", mainId);
        // The main id ends in the row id padded to six digits: id 42 gives a suffix of "000042".
        Assert.EndsWith(Id(created).ToString("D6"), mainId);
        Assert.Equal((int)BookVehicleStatus.Pending, created.GetProperty("status").GetInt32());
        // Sorted before comparing, because the order in which the passengers come back isn't part
        // of the contract.
        Assert.Equal(new[] { 402, 403 }, created.GetProperty("employeeIds").EnumerateArray().Select(e => e.GetInt32()).Order());
        // The registrant name is composed as last, middle, first from the seeded employee.
        Assert.Equal("Last401 Mid First401", created.GetProperty("registrantUserName").GetString());

        // Filtering by this test's own vehicle isolates the one booking; with no page given, the
        // page meta reports page 1.
        var list = await client.GetJson($"{Url}/filter?vehicleId={vehicle}");
        Assert.Equal(new[] { Id(created) }, list.GetProperty("data").EnumerateArray().Select(Id));
        Assert.Equal(1, list.GetProperty("meta").GetProperty("currentPage").GetInt32());
        Assert.Equal(Id(created), Id(await client.GetJson($"{Url}/{Id(created)}")));

        // Partial update: only arrivalLocation and employeeIds are sent. The fields left out keep
        // their values, and the passenger list is replaced rather than merged, so it becomes 403
        // alone.
        var updated = await (await client.PutAsJsonAsync($"{Url}/{Id(created)}", new { arrivalLocation = "Harbour", employeeIds = new[] { 403 } })).Read();
        Assert.Equal(("Harbour", "Office", "Meet the client"), (updated.GetProperty("arrivalLocation").GetString(),
            updated.GetProperty("departureLocation").GetString(), updated.GetProperty("reason").GetString()));
        // Normalised to UTC so it equals Day(2, 8) whichever offset form the server writes.
        Assert.Equal(Day(2, 8), updated.GetProperty("startDate").GetDateTime().ToUniversalTime());
        Assert.Equal(new[] { 403 }, updated.GetProperty("employeeIds").EnumerateArray().Select(e => e.GetInt32()));
        // The read resolves names: the vehicle name comes from NewVehicle and employeeNames holds
        // only the remaining passenger.
        var read = await client.GetJson($"{Url}/{Id(created)}");
        Assert.Equal(("Mr. Guest", "Car 60A-401", "Last401 Mid First401", "Last403 Mid First403"), (read.GetProperty("guests")[0].GetString(),
            read.GetProperty("vehicleName").GetString(), read.GetProperty("registrantUserName").GetString(), read.GetProperty("employeeNames")[0].GetString()));
        // An update that carries only guests replaces the whole guest list.
        var guests = await (await client.PutAsJsonAsync($"{Url}/{Id(created)}", new { guests = new[] { "Ms. New" } })).Read();
        Assert.Equal(new[] { "Ms. New" }, guests.GetProperty("guests").EnumerateArray().Select(g => g.GetString()));

        // Delete answers 204; a later read of the same id gives 404.
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{Url}/{Id(created)}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{Url}/{Id(created)}")).StatusCode);
    }

    [Fact]
    public async Task A_clash_or_a_bad_slot_is_refused_and_freed_slots_or_touching_ones_are_not()
    {
        await factory.AddEmployees(Hr, 411);
        var client = factory.ClientFor(411);
        // HR client holding the permission, needed for the rejection below.
        var hr = factory.ClientFor(Hr, "bookvehicles.assign.all");
        var vehicle = await NewVehicle(client, "60A-411");
        // Occupies 10:00 to 12:00 on day 3; the later bookings are placed against it.
        var first = await client.PostJson(Url, Booking(411, vehicle, Day(3, 10), Day(3, 12)));

        // 11:00 to 13:00 overlaps the first slot and is refused with 400 and the exact clash
        // message.
        var clash = await Refusal(await client.PostAsJsonAsync(Url, Booking(411, vehicle, Day(3, 11), Day(3, 13))));
        Assert.Equal((HttpStatusCode.BadRequest, "Trùng lịch: xe đã có lịch trong khoảng thời gian này."), clash);
        // 12:00 to 13:00 and 09:00 to 10:00 only touch the ends of the first slot and are
        // accepted, so slots that share just an end point don't clash.
        await client.PostJson(Url, Booking(411, vehicle, Day(3, 12), Day(3, 13)));
        await client.PostJson(Url, Booking(411, vehicle, Day(3, 9), Day(3, 10)));

        // A slot that starts yesterday is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(Url, Booking(411, vehicle, Day(-1, 10), Day(-1, 12)))).StatusCode);
        // A zero-length slot, with start equal to end, is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(Url, Booking(411, vehicle, Day(4, 12), Day(4, 12)))).StatusCode);

        (await client.PutAsJsonAsync($"{Url}/{Id(first)}/cancel", new { })).EnsureSuccessStatusCode();
        // Once the first booking is cancelled, the same 10:00 to 12:00 slot can be booked again;
        // cancelled bookings don't block.
        var again = await client.PostJson(Url, Booking(411, vehicle, Day(3, 10), Day(3, 12)));
        (await hr.PutAsJsonAsync($"{Url}/{Id(again)}/reject", new { reason = "No driver" })).EnsureSuccessStatusCode();
        // A rejected booking frees its slot too.
        var archived = await client.PostJson(Url, Booking(411, vehicle, Day(3, 10), Day(3, 12)));
        // Sets the Archived status straight in the database, since the calls above never reach it;
        // the next booking proves an archived row doesn't block either.
        await factory.WithDb(db => db.BookVehicles.Where(b => b.Id == Id(archived))
            .ExecuteUpdateAsync(s => s.SetProperty(b => b.Status, BookVehicleStatus.Archived)));
        await client.PostJson(Url, Booking(411, vehicle, Day(3, 10), Day(3, 12)));
    }

    [Fact]
    public async Task Only_a_pending_booking_moves_and_only_hr_approves_or_rejects_and_only_the_registrant_cancels()
    {
        await factory.AddEmployees(Hr, 421, 422, 423);
        var client = factory.ClientFor(421);
        // Holds the permission but isn't HR. It gets 400 with an HR-only message, while employee
        // Hr without the permission is stopped earlier with 403; both conditions are needed.
        var other = factory.ClientFor(422, "bookvehicles.assign.all");
        var hr = factory.ClientFor(Hr, "bookvehicles.assign.all");
        var vehicle = await NewVehicle(client, "60A-421");
        // Makes a one-hour 08:00 to 09:00 booking on the given day; every call uses a different
        // day, so the bookings never clash.
        async Task<int> New(int day) => Id(await client.PostJson(Url, Booking(421, vehicle, Day(day, 8), Day(day, 9))));

        var booking = await New(5);
        Assert.Equal((HttpStatusCode.BadRequest, "Chỉ HR mới được duyệt."),
            await Refusal(await other.PutAsJsonAsync($"{Url}/{booking}/approve", new { externalDriverName = "Mr. Taxi" })));
        Assert.Equal((HttpStatusCode.BadRequest, "Chỉ HR mới được từ chối."),
            await Refusal(await other.PutAsJsonAsync($"{Url}/{booking}/reject", new { })));
        Assert.Equal(HttpStatusCode.Forbidden, (await factory.ClientFor(Hr).PutAsJsonAsync($"{Url}/{booking}/reject", new { })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await factory.ClientFor(Hr).PutAsJsonAsync($"{Url}/{booking}/approve", new { driverId = 423 })).StatusCode);
        // A driver id of 0 with no external name counts as no driver chosen.
        Assert.Equal((HttpStatusCode.BadRequest, "Phải chọn tài xế hoặc nhập tên tài xế khác."),
            await Refusal(await hr.PutAsJsonAsync($"{Url}/{booking}/approve", new { driverId = 0 })));
        // Only the registrant may cancel, even for a client holding the permission.
        Assert.Equal((HttpStatusCode.BadRequest, "Chỉ người tạo mới được hủy."),
            await Refusal(await other.PutAsJsonAsync($"{Url}/{booking}/cancel", new { })));

        (await hr.PutAsJsonAsync($"{Url}/{booking}/approve", new { driverId = 423, note = "  ok  " })).EnsureSuccessStatusCode();
        // After approval the booking carries the driver, the approver Hr and the note trimmed from
        // "  ok  " to "ok".
        var approved = await client.GetJson($"{Url}/{booking}");
        Assert.Equal(((int)BookVehicleStatus.Approved, 423, Hr, "ok"), (approved.GetProperty("status").GetInt32(),
            approved.GetProperty("driverId").GetInt32(), approved.GetProperty("approvedById").GetInt32(), approved.GetProperty("approveNote").GetString()));
        Assert.Equal(("Last423 Mid First423", $"Last{Hr} Mid First{Hr}"), (approved.GetProperty("driverName").GetString(), approved.GetProperty("approvedByName").GetString()));
        // Edits are refused once a booking has left Pending; the three calls after it show that
        // approve, reject and cancel are refused too.
        Assert.Equal((HttpStatusCode.BadRequest, "Chỉ được sửa khi đang chờ phê duyệt."),
            await Refusal(await client.PutAsJsonAsync($"{Url}/{booking}", new { note = "late" })));
        Assert.Equal(HttpStatusCode.BadRequest, (await hr.PutAsJsonAsync($"{Url}/{booking}/approve", new { driverId = 423 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await hr.PutAsJsonAsync($"{Url}/{booking}/reject", new { })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"{Url}/{booking}/cancel", new { })).StatusCode);

        // A rejection sent with no reason stores a fixed default text as rejectReason.
        var rejected = await (await hr.PutAsJsonAsync($"{Url}/{await New(6)}/reject", new { })).Read();
        Assert.Equal(((int)BookVehicleStatus.Rejected, "Từ chối"), (rejected.GetProperty("status").GetInt32(), rejected.GetProperty("rejectReason").GetString()));

        // A cancellation keeps the reason it was given.
        var cancelled = await (await client.PutAsJsonAsync($"{Url}/{await New(7)}/cancel", new { reason = "Plans changed" })).Read();
        Assert.Equal(((int)BookVehicleStatus.Cancelled, "Plans changed"), (cancelled.GetProperty("status").GetInt32(), cancelled.GetProperty("cancelReason").GetString()));

        // The controller refuses a driver and an external name together; the service, given both, keeps the driver.
        using var scope = factory.Services.CreateScope();
        // Gives the scope's accessor a context whose user carries Hr as NameIdentifier, with an
        // authentication type so the identity counts as signed in; the service resolved from this
        // scope then sees HR as the caller without an HTTP request.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            User = new(new System.Security.Claims.ClaimsIdentity(new[] { new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.NameIdentifier, Hr.ToString()) }, "test")),
        };
        // Calls the service directly with both a driver and an external name, which the controller
        // would have refused.
        var both = await scope.ServiceProvider.GetRequiredService<IBookVehicleService>()
            .ApproveAsync(await New(8), new ApproveRideDTO { DriverId = 423, ExternalDriverName = "Mr. Taxi" });
        // The driver wins and the external name is cleared to null.
        Assert.Equal((423, null), (both.DriverId, both.ExternalDriverName));
    }

    [Fact]
    public async Task A_private_trip_is_masked_for_others_and_shown_to_its_registrant_passengers_and_hr()
    {
        await factory.AddEmployees(Hr, 431, 432, 433);
        var registrant = factory.ClientFor(431);
        var vehicle = await NewVehicle(registrant, "60A-431");
        // Private trip with passenger 432, booked next to a public one on the same vehicle.
        var trip = await registrant.PostJson(Url, Booking(431, vehicle, Day(9, 8), Day(9, 9), isPrivate: true, passengers: new[] { 432 }));
        await registrant.PostJson(Url, Booking(431, vehicle, Day(9, 10), Day(9, 11)));

        // Lists the vehicle's bookings as the given employee and picks the private trip; Single
        // also asserts that a masked trip is still listed, exactly once.
        async Task<JsonElement> Seen(int employeeId) =>
            (await factory.ClientFor(employeeId).GetJson($"{Url}/filter?vehicleId={vehicle}")).GetProperty("data")
                .EnumerateArray().Single(b => Id(b) == Id(trip));

        var masked = await Seen(433);
        // An outsider sees placeholder reason, arrival and registrant texts, and the passenger and
        // guest lists are emptied.
        Assert.Equal(("Đặt xe (ẩn)", "—", "Ẩn", 0, 0), (masked.GetProperty("reason").GetString(), masked.GetProperty("arrivalLocation").GetString(),
            masked.GetProperty("registrantUserName").GetString(), masked.GetProperty("employeeIds").GetArrayLength(), masked.GetProperty("guests").GetArrayLength()));
        // The registrant, the passenger and Hr see the real reason; Hr is signed in here without
        // any permission, so this visibility doesn't depend on it.
        foreach (var viewer in new[] { 431, 432, Hr })
            Assert.Equal("Meet the client", (await Seen(viewer)).GetProperty("reason").GetString());
    }
}
