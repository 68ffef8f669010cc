/*
 * Checks the vehicle API: create, list, page, read, partial update and delete. It also checks the
 * filter's sorting and paging limits and the 401 returned without a token. The shared database
 * holds other tests' vehicles, so list checks use Contains or lower bounds, and the filter test
 * narrows to its own rows through createdFrom.
 */
using System.Net;
using System.Net.Http.Json;

namespace Portal.Tests;

[Collection("portal")]
public class VehicleTests(PortalFactory factory)
{
    [Fact]
    public async Task Vehicles_are_created_listed_paged_read_updated_and_deleted()
    {
        await factory.AddEmployees(101);
        var client = factory.ClientFor(101);

        // The status given on create is kept, and the main id is the license plate.
        var van = await client.PostJson("/api/vehicles", new { name = "Van 101", licensePlate = "51A-10101", seats = 16, status = VehicleStatus.UnderMaintenance });
        var sedan = await client.PostJson("/api/vehicles", new { name = "Sedan 101", licensePlate = "51A-10102", seats = 4 });
        Assert.Equal("51A-10101", van.GetProperty("mainId").GetString());

        var all = await client.GetJson("/api/vehicles");
        // Contains rather than equality, because other tests' vehicles are listed too.
        Assert.Contains(all.EnumerateArray(), v => v.GetProperty("id").GetInt32() == sedan.GetProperty("id").GetInt32());

        var page = await client.GetJson("/api/vehicles/filter?page=1&pageSize=1");
        Assert.Single(page.GetProperty("data").EnumerateArray());
        // At least two, since other tests add vehicles to the same table.
        Assert.True(page.GetProperty("meta").GetProperty("totalCount").GetInt32() >= 2);

        var id = van.GetProperty("id").GetInt32();
        // Only seats is sent; the reads below show that name, plate and status keep their values.
        var updated = await (await client.PutAsJsonAsync($"/api/vehicles/{id}", new { seats = 12 })).Read();
        Assert.Equal(12, updated.GetProperty("seats").GetInt32());
        var read = await client.GetJson($"/api/vehicles/{id}");
        Assert.Equal("Van 101", read.GetProperty("name").GetString());
        Assert.Equal("51A-10101", read.GetProperty("mainId").GetString());
        Assert.Equal(12, read.GetProperty("seats").GetInt32());
        Assert.Equal((int)VehicleStatus.UnderMaintenance, read.GetProperty("status").GetInt32());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/vehicles/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/vehicles/{id}")).StatusCode);
        // A second delete of the same id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/vehicles/{id}")).StatusCode);
    }

    [Fact]
    public async Task The_filter_sorts_pages_and_bounds_the_list()
    {
        await factory.AddEmployees(102);
        var client = factory.ClientFor(102);
        // Round-trip ("O") timestamp taken before creating; escaped because it holds characters
        // such as ':' and '+' that aren't safe in a query string.
        var before = DateTime.UtcNow.ToString("O");
        foreach (var seats in new[] { 30, 10, 20 })
            await client.PostJson("/api/vehicles", new { name = $"Bus {seats}", licensePlate = $"52B-{seats}", seats });
        var mine = $"createdFrom={Uri.EscapeDataString(before)}";

        var bySeatsDesc = await client.GetJson($"/api/vehicles/filter?{mine}&sortBy=seats&sortDesc=true");
        Assert.Equal(new[] { 30, 20, 10 }, bySeatsDesc.GetProperty("data").EnumerateArray().Select(v => v.GetProperty("seats").GetInt32()));

        // sortBy is matched regardless of case and sorts ascending. Page 2 of size 2 over 10, 20,
        // 30 holds only 30, and totalPages is 3 / 2 rounded up, which is 2.
        var secondPage = await client.GetJson($"/api/vehicles/filter?{mine}&sortBy=SEATS&page=2&pageSize=2");
        Assert.Equal(new[] { 30 }, secondPage.GetProperty("data").EnumerateArray().Select(v => v.GetProperty("seats").GetInt32()));
        var meta = secondPage.GetProperty("meta");
        Assert.Equal((3, 2, 2, 2), (meta.GetProperty("totalCount").GetInt32(), meta.GetProperty("pageSize").GetInt32(),
            meta.GetProperty("currentPage").GetInt32(), meta.GetProperty("totalPages").GetInt32()));

        // Page and size of zero fall back to page 1 and size 20.
        var defaults = (await client.GetJson($"/api/vehicles/filter?{mine}&page=0&pageSize=0")).GetProperty("meta");
        Assert.Equal((1, 20), (defaults.GetProperty("currentPage").GetInt32(), defaults.GetProperty("pageSize").GetInt32()));
        // A page size of 500 is capped at 200.
        var capped = (await client.GetJson($"/api/vehicles/filter?{mine}&pageSize=500")).GetProperty("meta");
        Assert.Equal(200, capped.GetProperty("pageSize").GetInt32());

        // A createdFrom of tomorrow matches nothing.
        var future = Uri.EscapeDataString(DateTime.UtcNow.AddDays(1).ToString("O"));
        Assert.Empty((await client.GetJson($"/api/vehicles/filter?createdFrom={future}")).GetProperty("data").EnumerateArray());
    }

    [Fact]
    public async Task A_request_without_a_token_gets_401()
    {
        // A plain client carries no Authorization header, so the request is refused with 401.
        var response = await factory.CreateClient().GetAsync("/api/vehicles");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
