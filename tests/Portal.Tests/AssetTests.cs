using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using portal.Enums;
using portal.Models;

namespace Portal.Tests;

[Collection("portal")]
public class AssetTests(PortalFactory factory)
{
    private const string Manage = "Asset.manage";

    private Task<int> AddCategory(string name) => factory.WithDb(async db =>
    {
        var category = new AssetCategory { Name = name };
        db.AssetCategories.Add(category);
        await db.SaveChangesAsync();
        return category.Id;
    });

    private static object NewAsset(string name, string prefix, int categoryId, decimal price = 100, AssetStatus status = AssetStatus.Available, string date = "2024-01-10T00:00:00Z") =>
        new { name, prefix, assetCategoryId = categoryId, purchasePrice = price, status, purchaseDate = date, serialNumber = "SN-" + name };

    private static int Id(JsonElement e) => e.GetProperty("id").GetInt32();

    private static IEnumerable<string> Names(JsonElement page) =>
        page.GetProperty("data").EnumerateArray().Select(a => a.GetProperty("name").GetString()!);

    [Fact]
    public async Task Assets_are_created_with_a_sku_listed_filtered_read_updated_and_deleted()
    {
        await factory.AddEmployees(201);
        var client = factory.ClientFor(201, Manage);
        var category = await AddCategory("Laptops 201");

        var laptop = await client.PostJson("/api/Asset", NewAsset("Laptop 201", "LAP", category, 1500));
        var monitor = await client.PostJson("/api/Asset", NewAsset("Monitor 201", "MON", category, 300));
        Assert.Equal($"LAP{Id(laptop):D6}", laptop.GetProperty("sku").GetString());
        Assert.Equal($"MON{Id(monitor):D6}", monitor.GetProperty("sku").GetString());
        Assert.Equal("Laptops 201", laptop.GetProperty("assetCategoryName").GetString());

        Assert.Contains(Id(monitor), (await client.GetJson("/api/Asset")).EnumerateArray().Select(Id));
        Assert.Equal(new[] { "Laptop 201" }, Names(await client.GetJson($"/api/Asset/filter?assetCategoryId={category}&name=LAPTOP")));

        var updated = await (await client.PutAsJsonAsync($"/api/Asset/{Id(laptop)}", new { status = AssetStatus.InUse })).Read();
        Assert.Equal((int)AssetStatus.InUse, updated.GetProperty("status").GetInt32());
        var read = await client.GetJson($"/api/Asset/{Id(laptop)}");
        Assert.Equal(("Laptop 201", 1500m, $"LAP{Id(laptop):D6}"),
            (read.GetProperty("name").GetString(), read.GetProperty("purchasePrice").GetDecimal(), read.GetProperty("sku").GetString()));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/Asset/{Id(laptop)}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Asset/{Id(laptop)}")).StatusCode);
    }

    [Fact]
    public async Task Create_and_update_need_the_manage_permission_and_reads_only_a_sign_in()
    {
        await factory.AddEmployees(202);
        var category = await AddCategory("Chairs 202");
        var asset = await factory.ClientFor(202, "asset.MANAGE").PostJson("/api/Asset", NewAsset("Chair 202", "CH", category));
        var reader = factory.ClientFor(202, "Asset.view");

        Assert.Equal(HttpStatusCode.Forbidden, (await reader.PostAsJsonAsync("/api/Asset", NewAsset("Chair x", "CH", category))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await reader.PutAsJsonAsync($"/api/Asset/{Id(asset)}", new { name = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await reader.GetAsync($"/api/Asset/{Id(asset)}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().GetAsync($"/api/Asset/{Id(asset)}")).StatusCode);
    }

    [Fact]
    public async Task The_filter_narrows_by_status_category_ranges_and_meeting_room()
    {
        await factory.AddEmployees(203);
        var client = factory.ClientFor(203, Manage);
        var category = await AddCategory("Projectors 203");
        var cheap = await client.PostJson("/api/Asset", NewAsset("Cheap 203", "P", category, 100, AssetStatus.Available, "2023-03-01T00:00:00Z"));
        await client.PostJson("/api/Asset", NewAsset("Middle 203", "P", category, 500, AssetStatus.InUse, "2024-03-01T00:00:00Z"));
        await client.PostJson("/api/Asset", NewAsset("Dear 203", "P", category, 900, AssetStatus.Lost, "2025-03-01T00:00:00Z"));
        var mine = $"/api/Asset/filter?assetCategoryId={category}&sortBy=purchasePrice";

        Assert.Equal(new[] { "Middle 203" }, Names(await client.GetJson($"{mine}&status={(int)AssetStatus.InUse}")));
        Assert.Equal(new[] { "Middle 203", "Dear 203" }, Names(await client.GetJson($"{mine}&purchasePriceMin=500")));
        Assert.Equal(new[] { "Cheap 203", "Middle 203" }, Names(await client.GetJson($"{mine}&purchasePriceMax=500")));
        Assert.Equal(new[] { "Middle 203" }, Names(await client.GetJson($"{mine}&purchaseDateFrom=2024-01-01T00:00:00Z&purchaseDateTo=2024-12-31T00:00:00Z")));
        Assert.Equal(new[] { "Cheap 203" }, Names(await client.GetJson($"{mine}&sku=P{Id(cheap):D6}")));

        var roomId = await factory.WithDb(async db =>
        {
            var room = new MeetingRoom { Name = "Room 203", Location = "Floor 2", Seats = 8 };
            db.MeetingRooms.Add(room);
            await db.SaveChangesAsync();
            db.MeetingRoomAssets.Add(new MeetingRoomAsset { MeetingRoomId = room.Id, AssetId = Id(cheap) });
            await db.SaveChangesAsync();
            return room.Id;
        });
        var inRoom = await client.GetJson($"/api/Asset/filter?meetingRoomId={roomId}");
        Assert.Equal(new[] { "Cheap 203" }, Names(inRoom));
        var room = inRoom.GetProperty("data")[0].GetProperty("meetingRooms")[0];
        Assert.Equal(("Room 203", "Cheap 203"), (room.GetProperty("meetingRoomName").GetString(), room.GetProperty("assetName").GetString()));
    }

    [Fact]
    public async Task An_asset_is_busy_only_while_a_live_booking_of_a_room_holding_it_overlaps()
    {
        await factory.AddEmployees(204);
        var client = factory.ClientFor(204, Manage);
        var asset = Id(await client.PostJson("/api/Asset", NewAsset("Screen 204", "SC", await AddCategory("Screens 204"))));
        var start = new DateTimeOffset(2030, 5, 6, 9, 0, 0, TimeSpan.Zero);
        var (booking, cancelled, otherRoom) = await factory.WithDb(async db =>
        {
            var holding = new MeetingRoom { Name = "Holding 204", Location = "A", Seats = 4 };
            var other = new MeetingRoom { Name = "Other 204", Location = "B", Seats = 4 };
            db.MeetingRooms.AddRange(holding, other);
            await db.SaveChangesAsync();
            db.MeetingRoomAssets.Add(new MeetingRoomAsset { MeetingRoomId = holding.Id, AssetId = asset });
            var live = new BookMeetingRoom { RoomId = holding.Id, OrganizerId = 204, StartUtc = start, EndUtc = start.AddHours(1) };
            var gone = new BookMeetingRoom { RoomId = holding.Id, OrganizerId = 204, StartUtc = start.AddHours(3), EndUtc = start.AddHours(4), Status = BookMeetingRoomStatus.Cancelled };
            var elsewhere = new BookMeetingRoom { RoomId = other.Id, OrganizerId = 204, StartUtc = start.AddHours(5), EndUtc = start.AddHours(6) };
            db.BookMeetingRooms.AddRange(live, gone, elsewhere);
            await db.SaveChangesAsync();
            return (live.Id, gone.Id, elsewhere.Id);
        });

        async Task<bool> Free(DateTimeOffset from, DateTimeOffset to, int? exclude = null)
        {
            var url = $"/api/Asset/{asset}/is-available?fromUtc={Uri.EscapeDataString(from.ToString("O"))}&toUtc={Uri.EscapeDataString(to.ToString("O"))}";
            return (await client.GetJson(exclude == null ? url : $"{url}&excludeBookingId={exclude}")).GetBoolean();
        }

        Assert.False(await Free(start.AddMinutes(30), start.AddMinutes(90)));
        Assert.True(await Free(start.AddMinutes(30), start.AddMinutes(90), booking));
        Assert.True(await Free(start.AddHours(1), start.AddHours(2)));
        Assert.True(await Free(start.AddHours(-1), start));
        Assert.True(await Free(start.AddHours(3), start.AddHours(4)));
        Assert.True(await Free(start.AddHours(5), start.AddHours(6)));
    }
}
