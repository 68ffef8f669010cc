/*
 * Builds the "course" dashboard widget for one employee, who is taken from the widget context or
 * else from the current user. It runs two database queries: the employee's five newest created
 * courses and the five newest courses they are enrolled in. Each result is mapped to label/status
 * items, one list per section.
 */
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.Models;

namespace portal.Services;

public class CourseWidgetProvider : IWidgetProvider
{
    private readonly ApplicationDbContext _db;
    private readonly ICurrentUserContext _current;

    public string Key => "course";

    public CourseWidgetProvider(ApplicationDbContext db, ICurrentUserContext current)
    {
        _db = db;
        _current = current;
    }

    public async Task<Widget> BuildWidgetAsync(WidgetContext ctx)
    {
        // The explicit context employee wins; the current user's id is used only when the context
        // leaves it null.
        var employeeId = ctx.EmployeeId ?? _current.EmployeeId;

        // Ownership is read from the audit creator field; ordering by CreatedAt before Take(5)
        // keeps the five most recent, and the projection fetches only name and status.
        var createdCourses = await _db.InternalCourses
            .Where(c => c.AuditInfo.CreatedById == employeeId)
            .OrderByDescending(c => c.CreatedAt)
            .Take(5)
            .Select(c => new { c.Name, c.Status })
            .ToListAsync();

        // Enrollment rows are ordered by the linked course's creation time, not by when the
        // employee joined, so "newest" here means newest course.
        var participatedCourses = await _db.CourseEmployees
            .Where(a => a.EmployeeId == employeeId)
            .Include(a => a.Course)
            .OrderByDescending(a => a.Course.CreatedAt)
            .Take(5)
            .Select(a => new { a.Course.Name, a.Course.Status })
            .ToListAsync();

        // Status becomes display text via ToString, so the widget shows whatever that type's
        // string form is.
        var created = createdCourses.Select(c => new WidgetItem
        {
            WidgetItemLabel = c.Name,
            WidgetItemStatus = c.Status.ToString()
        }).ToList();

        var participated = participatedCourses.Select(c => new WidgetItem
        {
            WidgetItemLabel = c.Name,
            WidgetItemStatus = c.Status.ToString()
        }).ToList();

        return new Widget
        {
            Key = Key,
            TitleLabel = "Khóa học",
            TitleColor = "#2563eb",
            Sections = new List<WidgetSection>
            {
                new()
                {
                    SectionLabel = "Khóa học đã tạo",
                    SectionColor = "#eff6ff",
                    Items = created
                },
                new()
                {
                    SectionLabel = "Khóa học đã đăng ký",
                    SectionColor = "#e0f2fe",
                    Items = participated
                }
            },
            Hints = new List<string>
            {
                "Theo dõi các khóa học bạn đã tạo và đã đăng ký.",
                "Đảm bảo hoàn thành bài kiểm tra để được cấp chứng nhận."
            }
        };
    }
}
