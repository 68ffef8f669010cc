/*
 * Builds the gate-pass sign-off widget for one employee. It loads all of that sender's gate-pass
 * workflows with their nodes in a single query, then derives everything else in memory from that
 * list. That includes this month's signed, pending and percent-signed figures, plus item lists for
 * passes covering today and for passes covering next week. Calendar boundaries are computed from
 * the local date first; each filter is an interval-overlap test against those boundaries.
 */
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.Enums;
using portal.Models;

namespace portal.Services
{
    /// <summary>
    /// Counts and lists are computed in memory over the user's loaded gate-pass workflows.
    /// </summary>
    public class GatePassWidgetProvider(ApplicationDbContext db, ICurrentUserContext current) : IWidgetProvider
    {
        private readonly ApplicationDbContext _db = db;
        private readonly ICurrentUserContext _current = current;

        /// <summary>
        /// This key is stamped onto the returned widget.
        /// </summary>
        public string Key => "leave-request";

        public async Task<Widget> BuildWidgetAsync(WidgetContext ctx)
        {
            // All date windows below derive from the machine's local date, so results shift at
            // local midnight.
            DateOnly today = DateOnly.FromDateTime(DateTime.Today);

            int thisMonth = today.Month;

            DateOnly startOfThisWeek = today;
            // DayOfWeek counts Sunday as 0, so on a Wednesday (3) this adds 4 days and lands on
            // Sunday; on a Sunday it adds 7.
            DateOnly endOfThisWeek = today.AddDays(7 - (int)today.DayOfWeek);

            // Next week (Monday–Sunday)
            DateOnly startOfNextWeek = endOfThisWeek.AddDays(1);
            // Next week spans the seven days after endOfThisWeek, e.g. Monday through Sunday when
            // endOfThisWeek is a Sunday.
            DateOnly endOfNextWeek = startOfNextWeek.AddDays(6);

            // DaysInMonth gives the last valid day, e.g. 30 for April or 29 for February in a leap
            // year.
            DateOnly endOfThisMonth = new DateOnly(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month));

            // Falls back to the current user when the context carries no employee id.
            var employeeId = ctx.EmployeeId ?? _current.EmployeeId;

            // GatePassWorkflows rows are filtered only by sender; every other filter runs on this
            // loaded list, so its size grows with the employee's full history.
            var allWorkflows = await _db.GatePassWorkflows
                .Where(x => x.SenderId == employeeId)
                .Include(x => x.GatePassNodes)
                .ToListAsync();

            DateOnly startOfThisMonth = new(today.Year, today.Month, 1);
            // AddMonths handles the year rollover, so January yields December of the previous
            // year.
            DateOnly startOfLastMonth = startOfThisMonth.AddMonths(-1);
            DateOnly endOfLastMonth = new DateOnly(startOfLastMonth.Year, startOfLastMonth.Month, DateTime.DaysInMonth(startOfLastMonth.Year, startOfLastMonth.Month));

            // A pass counts for the month when its time range overlaps the month at all: it ends
            // on or after the 1st at 00:00 and starts no later than the last day at the final
            // tick.
            int signedThisMonth = allWorkflows.Count(w =>
            w.Status == GeneralWorkflowStatusType.Approved &&
            w.GatePassEndTime >= startOfThisMonth.ToDateTime(TimeOnly.MinValue) &&
            w.GatePassStartTime <= endOfThisMonth.ToDateTime(TimeOnly.MaxValue));

            // Draft and Pending both count as not yet signed.
            int pendingThisMonth = allWorkflows.Count(w =>
                (w.Status == GeneralWorkflowStatusType.Pending || w.Status == GeneralWorkflowStatusType.Draft) &&
                w.GatePassEndTime >= startOfThisMonth.ToDateTime(TimeOnly.MinValue) &&
                w.GatePassStartTime <= endOfThisMonth.ToDateTime(TimeOnly.MaxValue));

            // The total applies no status filter, so other statuses are included here but in
            // neither count above; signed plus pending can be less than the total.
            int totalThisMonth = allWorkflows.Count(w =>
                w.GatePassEndTime >= startOfThisMonth.ToDateTime(TimeOnly.MinValue) &&
                w.GatePassStartTime <= endOfThisMonth.ToDateTime(TimeOnly.MaxValue));

            // The zero guard avoids dividing by zero with no passes this month; e.g. 3 signed of 4
            // gives 75.0 after "0.0" formatting.
            double percentApproved = totalThisMonth == 0 ? 0 : (signedThisMonth * 100.0 / totalThisMonth);

            // Same overlap rule narrowed to today's full day, listed by start time.
            var today_workflows = allWorkflows.Where(w =>
                w.GatePassStartTime <= today.ToDateTime(TimeOnly.MaxValue) &&
                w.GatePassEndTime >= today.ToDateTime(TimeOnly.MinValue)
                ).OrderBy(w => w.GatePassStartTime).ToList();
            // Keeps passes whose range touches any moment of next week.
            var seven_day_workflows = allWorkflows.Where(w =>
                w.GatePassStartTime <= endOfNextWeek.ToDateTime(TimeOnly.MaxValue) &&
                w.GatePassEndTime >= startOfNextWeek.ToDateTime(TimeOnly.MinValue)
                ).OrderBy(w => w.GatePassStartTime).ToList();

            var widgetSummary = new WidgetSummary
            {
                WidgetSummaryTitle = $"Ra cổng trong tháng {thisMonth}",
                Items = new List<WidgetSummaryItem>
                {
                    new WidgetSummaryItem { Label = "Đã ký", Value = signedThisMonth.ToString() },
                    new WidgetSummaryItem { Label = "Chưa ký", Value = pendingThisMonth.ToString() },
                    new WidgetSummaryItem { Label = "% đã ký", Value = percentApproved.ToString("0.0") + "%" }
                }
            };

            // A null MainId falls back to a placeholder label; each item links to the workflow by
            // its Id.
            var todayItems = today_workflows
                .Select(w => new WidgetItem
                {
                    WidgetItemLabel = w.MainId ?? "Không tên",
                    WidgetItemValue = "Hạn: ",
                    WidgetItemUrl = $"/workflows/{w.Id}"
                })
                .ToList();
            var sevenDayItems = seven_day_workflows
                .Select(w => new WidgetItem
                {
                    WidgetItemLabel = w.MainId ?? "Không tên",
                    WidgetItemValue = "Hạn: ",
                    WidgetItemUrl = $"/workflows/{w.Id}"
                })
                .ToList();
            // The summary figures sit above two sections: today's passes first, then next week's.
            return new Widget
            {
                Key = this.Key,
                TitleLabel = "Ký duyệt",
                TitleColor = "#22c55e",
                Summary = widgetSummary,
                Sections = new List<WidgetSection>
                {
                    new()
                    {
                        SectionLabel = "Hôm nay",
                        SectionColor = "#dcfce7",
                        Items = todayItems
                    },
                    new()
                    {
                        SectionLabel = "7 ngày tới",
                        SectionColor = "#f0fdf4",
                        Items = sevenDayItems
                    }
                },
                Hints = new List<string>
                {
                    "Phiếu ra cổng được sử dụng thay cho đơn xin đi công tác. Do đó, nhân sự có thể nộp phiếu này nhiều lần.",
                    "Hạn cuối trong tuần sẽ được nhắc ở đây."
                }
            };
        }
    }
}
