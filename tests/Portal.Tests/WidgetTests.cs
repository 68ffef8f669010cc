/*
 * Integration tests that drive the portal's widget-definition, widget and dashboard-layout
 * endpoints over HTTP through the shared PortalFactory. Each test first seeds its own employees
 * and, usually, replaces every widget definition through Definitions. It then calls the API as one
 * employee and reduces the JSON replies with Keys, Layout or Items to compare them. Some tests
 * also change rows directly between calls to check what a later read picks up.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using portal.Enums;
using portal.Models;

namespace Portal.Tests;

/// <summary>
/// Tests in this collection share one factory and database, so each test uses its own employee ids
/// and either resets the definitions or asserts loosely.
/// </summary>
[Collection("portal")]
public class WidgetTests(PortalFactory factory)
{
    /// <summary>
    /// Replaces every widget definition, so a test sees only its own.
    /// </summary>
    private Task Definitions(params WidgetDefinition[] definitions) => factory.WithDb(async db =>
    {
        // Deletes every row in the database first, so definitions left by earlier tests cannot
        // appear alongside the new ones.
        await db.WidgetDefinitions.ExecuteDeleteAsync();
        db.WidgetDefinitions.AddRange(definitions);
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// Name repeats the key, and with no permissions given the definition requires none.
    /// </summary>
    private static WidgetDefinition Def(string key, bool active = true, params string[] permissions) =>
        new() { Key = key, Name = key, IsActive = active, RequiredPermissions = permissions.ToList() };

    /// <summary>
    /// Widget lists carry "key" while dashboard column widgets carry "widgetKey", so the helper
    /// reads whichever one is present.
    /// </summary>
    private static IEnumerable<string> Keys(JsonElement widgets) =>
        widgets.EnumerateArray().Select(w => (w.TryGetProperty("key", out var k) ? k : w.GetProperty("widgetKey")).GetString()!);

    /// <summary>
    /// Keeps the reply's order, so comparing with a sequence also checks how the layout is sorted.
    /// </summary>
    private static IEnumerable<(string, int, int)> Layout(JsonElement dashboard) => dashboard.GetProperty("widgets").EnumerateArray()
        .Select(w => (w.GetProperty("widgetKey").GetString()!, w.GetProperty("columnIndex").GetInt32(), w.GetProperty("order").GetInt32()));

    private static IEnumerable<string> Items(JsonElement section) =>
        section.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("widgetItemLabel").GetString()!);

    [Fact]
    public async Task Widget_definitions_are_created_read_updated_listed_and_deleted()
    {
        await factory.AddEmployees(501);
        var client = factory.ClientFor(501);
        // This test never clears definitions, so ids from the POST replies are used to find its
        // own rows.
        var ids = new List<long>();
        foreach (var key in new[] { "def-a", "def-b", "def-c" })
            ids.Add((await client.PostJson("/api/widgetdefinitions", new { key, name = "Name " + key, requiredPermissions = new[] { "Report.View" } })).GetProperty("id").GetInt64());

        var read = await client.GetJson($"/api/widgetdefinitions/{ids[0]}");
        Assert.Equal(("def-a", true), (read.GetProperty("key").GetString(), read.GetProperty("isActive").GetBoolean()));

        // The body sets only isActive, and the assertion below checks that name and
        // requiredPermissions keep their values.
        var updated = await (await client.PutAsJsonAsync($"/api/widgetdefinitions/{ids[0]}", new { isActive = false })).Read();
        Assert.Equal(("Name def-a", false, "Report.View"), (updated.GetProperty("name").GetString(), updated.GetProperty("isActive").GetBoolean(),
            updated.GetProperty("requiredPermissions")[0].GetString()));

        // Other tests' definitions may also be listed, so this only checks that one of ours is
        // present.
        Assert.Contains(ids[2], (await client.GetJson("/api/widgetdefinitions")).EnumerateArray().Select(d => d.GetProperty("id").GetInt64()));
        // skip=1 with take=1 is the second page of size one, hence currentPage 2.
        var page = await client.GetJson("/api/widgetdefinitions/filter?skip=1&take=1");
        Assert.Single(page.GetProperty("data").EnumerateArray());
        Assert.True(page.GetProperty("meta").GetProperty("totalCount").GetInt32() >= 3);
        Assert.Equal(2, page.GetProperty("meta").GetProperty("currentPage").GetInt32());

        // After a 204 delete, reading the same id gives 404.
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/widgetdefinitions/{ids[1]}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/widgetdefinitions/{ids[1]}")).StatusCode);
    }

    [Fact]
    public async Task Widgets_list_the_active_definitions_and_build_only_keys_with_an_active_definition_and_a_provider()
    {
        await factory.AddEmployees(511);
        // The inactive definition must be missing from the list, which keeps the insertion order.
        await Definitions(Def("leave-request"), Def("course"), Def("news"), Def("inactive", active: false));
        var client = factory.ClientFor(511);

        Assert.Equal(new[] { "leave-request", "course", "news" }, Keys(await client.GetJson("/api/widgets")));
        Assert.Equal(new[] { "course" }, Keys(await client.GetJson("/api/widgets/course")));
        // news has an active definition here and still builds no widget.
        Assert.Empty(Keys(await client.GetJson("/api/widgets/news")));
        // Replacing the definitions drops news entirely and switches course off.
        await Definitions(Def("leave-request"), Def("course", active: false));
        Assert.Empty(Keys(await client.GetJson("/api/widgets/course")));
        // Keys around commas are trimmed; course is inactive and news has no definition, so only
        // leave-request is built.
        Assert.Equal(new[] { "leave-request" }, Keys(await client.GetJson("/api/widgets/batch?keys=course, news ,leave-request")));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/widgets/batch?keys=")).StatusCode);
    }

    [Fact]
    public async Task The_cards_are_computed_from_gate_passes_and_courses()
    {
        await factory.AddEmployees(521, 522);
        await Definitions(Def("leave-request"), Def("course"));
        var today = DateTime.Today;
        // Builds an instant from local midnight plus days and hours, at offset zero.
        var at = (int day, int hour) => new DateTimeOffset(today.AddDays(day).AddHours(hour), TimeSpan.Zero);
        // On the 17th this is -16, which is the 1st; on the 1st it is +1, the 2nd.
        var otherDay = today.Day > 1 ? 1 - today.Day : 1; // another day of this month
        await factory.WithDb(async db =>
        {
            // Clears all gate passes so the counts below see only these five.
            await db.GatePassWorkflows.ExecuteDeleteAsync();
            GatePassWorkflow Pass(string id, GeneralWorkflowStatusType status, DateTimeOffset from, DateTimeOffset to) =>
                new() { MainId = id, Status = status, GatePassStartTime = from, GatePassEndTime = to, SenderId = 521 };
            db.GatePassWorkflows.AddRange(
                Pass("GP-TODAY", GeneralWorkflowStatusType.Approved, at(0, 8), at(0, 10)),
                Pass("GP-LONG", GeneralWorkflowStatusType.Pending, at(0, 8), at(8, 10)),
                Pass("GP-DRAFT", GeneralWorkflowStatusType.Draft, at(otherDay, 2), at(otherDay, 3)),
                Pass("GP-REJECTED", GeneralWorkflowStatusType.Rejected, at(otherDay, 2), at(otherDay, 3)),
                Pass("GP-LAST-YEAR", GeneralWorkflowStatusType.Approved, at(-400, 8), at(-400, 9)));
            var created = new InternalCourse { Name = "Created course", Status = CourseStatus.Published };
            var joined = new InternalCourse { Name = "Joined course", Status = CourseStatus.Draft };
            db.InternalCourses.AddRange(created, joined);
            await db.SaveChangesAsync();
            // Writes the creator straight into the row, which needs created.Id and so can only run
            // after the first SaveChangesAsync; the interpolated values are sent as SQL
            // parameters.
            await db.Database.ExecuteSqlAsync($"UPDATE \"InternalCourses\" SET \"CreatedById\" = {521} WHERE \"Id\" = {created.Id}");
            // Employee 521 joins the draft course without having created it.
            db.CourseEmployees.Add(new CourseEmployee { CourseId = joined.Id, EmployeeId = 521 });
            await db.SaveChangesAsync();
        });
        var client = factory.ClientFor(521);

        var gatePass = (await client.GetJson("/api/widgets/leave-request"))[0];
        Assert.Equal(new[] { "1", "2", "25.0%" }, gatePass.GetProperty("summary").GetProperty("items").EnumerateArray().Select(i => i.GetProperty("value").GetString()));
        // Sorting and then reversing makes the check ignore reply order; GP-TODAY sorts after
        // GP-LONG, so reversed they read GP-TODAY, GP-LONG.
        Assert.Equal(new[] { "GP-TODAY", "GP-LONG" }, Items(gatePass.GetProperty("sections")[0]).Order().Reverse());
        // Only GP-LONG, which runs eight days, appears in the second section; GP-TODAY ends today.
        Assert.Equal(new[] { "GP-LONG" }, Items(gatePass.GetProperty("sections")[1]));
        // DayOfWeek counts Sunday as 0, so Wednesday (3) gives 6 days ahead, Saturday (6) gives 3
        // and Sunday gives 9.
        var nextWeek = 9 - (int)today.DayOfWeek; // the Tuesday after this week's Sunday
        await factory.WithDb(async db =>
        {
            // GP-OTHER overlaps both periods but is sent by 522, so it must stay out of 521's
            // sections.
            db.GatePassWorkflows.AddRange(
                new GatePassWorkflow { MainId = "GP-NEXT-WEEK", GatePassStartTime = at(nextWeek, 8), GatePassEndTime = at(nextWeek, 10), SenderId = 521 },
                new GatePassWorkflow { MainId = "GP-OTHER", GatePassStartTime = at(0, 8), GatePassEndTime = at(nextWeek, 10), SenderId = 522 });
            await db.SaveChangesAsync();
        });
        gatePass = (await client.GetJson("/api/widgets/leave-request"))[0];
        Assert.Equal(new[] { "GP-TODAY", "GP-LONG" }, Items(gatePass.GetProperty("sections")[0]).Order().Reverse());
        Assert.Equal(new[] { "GP-LONG", "GP-NEXT-WEEK" }, Items(gatePass.GetProperty("sections")[1]));

        var course = (await client.GetJson("/api/widgets/course"))[0];
        // 521 created only "Created course", and the joined draft course appears in the second
        // section with its status.
        Assert.Equal(new[] { "Created course" }, Items(course.GetProperty("sections")[0]));
        Assert.Equal(new[] { "Draft" }, course.GetProperty("sections")[1].GetProperty("items").EnumerateArray().Select(i => i.GetProperty("widgetItemStatus").GetString()));
        var other = (await factory.ClientFor(522).GetJson("/api/widgets/course"))[0];
        // Employee 522 neither created nor joined a course, so every section is empty.
        Assert.All(other.GetProperty("sections").EnumerateArray(), s => Assert.Empty(Items(s)));
    }

    [Fact]
    public async Task A_layout_is_created_on_first_read_saved_reset_and_built_into_columns()
    {
        await factory.AddEmployees(531, 532);
        await Definitions(Def("leave-request"), Def("course"), Def("news"));
        var client = factory.ClientFor(531);

        var first = await client.GetJson("/api/dashboard/layout");
        // The first read creates a layout with one active definition per column, each at order 1.
        Assert.Equal(new[] { ("leave-request", 0, 1), ("course", 1, 1), ("news", 2, 1) }, Layout(first));

        var saved = new { widgets = new[] { new { widgetKey = "course", columnIndex = 1, order = 2 }, new { widgetKey = "leave-request", columnIndex = 1, order = 1 }, new { widgetKey = "news", columnIndex = 0, order = 1 } } };
        await client.PostJson("/api/dashboard/layout", saved);
        // The save was sent unordered and is read back sorted by column and then by order.
        Assert.Equal(new[] { ("news", 0, 1), ("leave-request", 1, 1), ("course", 1, 2) }, Layout(await client.GetJson("/api/dashboard/layout")));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/dashboard/layout", new { widgets = Array.Empty<object>() })).StatusCode);

        var columns = await client.GetJson("/api/dashboard");
        // Column 0 is listed because news is placed there, yet news builds no widget, so its list
        // is empty.
        Assert.Equal(new[] { 0, 1 }, columns.EnumerateArray().Select(c => c.GetProperty("columnIndex").GetInt32()));
        Assert.Empty(Keys(columns[0].GetProperty("widgets")));
        Assert.Equal(new[] { "leave-request", "course" }, Keys(columns[1].GetProperty("widgets")));

        await client.PostJson("/api/dashboard/reset", new { });
        // Reset brings back exactly the layout made on first read.
        Assert.Equal(Layout(first), Layout(await client.GetJson("/api/dashboard/layout")));

        var forOne = new { widgets = new[] { new { widgetKey = "news", columnIndex = 3, order = 1 } } };
        // Saving for another employee's id is refused, and an own-id body without widgets is
        // rejected.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync("/api/dashboard/layout/532", forOne)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/dashboard/layout/531", new { })).StatusCode);
        await client.PostJson("/api/dashboard/layout/531", forOne);
        Assert.Contains(("news", 3, 1), Layout(await client.GetJson("/api/dashboard/layout")));
        // The layout saved for 531 does not leak into 532's layout.
        Assert.DoesNotContain(("news", 3, 1), Layout(await factory.ClientFor(532).GetJson("/api/dashboard/layout")));
    }

    [Fact]
    public async Task The_layout_follows_the_users_permissions_and_fills_four_columns_row_by_row()
    {
        await factory.AddEmployees(541, 542);
        // report lists two required permissions, while the client for 541 is built with only
        // "report.view".
        await Definitions(Def("w1"), Def("w2"), Def("w3"), Def("w4"), Def("w5"), Def("report", true, "Report.View", "Report.Admin"));

        var holder = await factory.ClientFor(541, "report.view").GetJson("/api/dashboard/layout");
        // Six widgets over four columns fill row by row: index i goes to column i % 4 at order i /
        // 4 + 1, so w5 (index 4) is (0, 2) and report (index 5) is (1, 2).
        Assert.Equal(new[] { ("w1", 0, 1), ("w5", 0, 2), ("w2", 1, 1), ("report", 1, 2), ("w3", 2, 1), ("w4", 3, 1) }, Layout(holder));
        var client = factory.ClientFor(542);
        Assert.DoesNotContain("report", Layout(await client.GetJson("/api/dashboard/layout")).Select(w => w.Item1));

        // Saves a partial layout, with w2 at a high order in column 3 and w5 in column 0.
        await client.PostJson("/api/dashboard/layout", new { widgets = new[] { new { widgetKey = "w2", columnIndex = 3, order = 4 }, new { widgetKey = "w5", columnIndex = 0, order = 1 } } });
        await factory.WithDb(async db =>
        {
            // Changes the definitions behind the API so the next read must bring the saved layout
            // in line with them.
            await db.WidgetDefinitions.Where(d => d.Key == "w5").ExecuteUpdateAsync(s => s.SetProperty(d => d.IsActive, false));
            db.WidgetDefinitions.Add(Def("w6"));
            await db.SaveChangesAsync();
        });
        var synced = Layout(await client.GetJson("/api/dashboard/layout")).ToList();
        // The saved place of w2 survives, the deactivated w5 is dropped, and the new w6 is added
        // with the rest.
        Assert.Contains(("w2", 3, 4), synced);
        Assert.DoesNotContain("w5", synced.Select(w => w.Item1));
        // Sorting the keys makes this check ignore placement; only w2 and w1 have fixed positions.
        Assert.Equal(new[] { "w1", "w2", "w3", "w4", "w6" }, synced.Select(w => w.Item1).Order());
        Assert.Contains(("w1", 2, 1), synced);
    }
}
