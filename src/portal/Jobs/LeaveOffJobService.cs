/*
 * Runs the leave increment at most once per UTC calendar month by checking a SystemJobHistory row
 * keyed by job name. RunMonthlyIncrementAsync checks that row, adds one day through
 * ILeaveOffService, and then stamps the row with the current time. The stamp is written only after
 * the increment returns, so an increment that throws leaves the month open for another run.
 */
using Microsoft.EntityFrameworkCore;
using portal.Models;
using portal.Db;
using Microsoft.Extensions.Logging;

namespace portal.Jobs;

public class LeaveOffJobService
{
    private readonly ILeaveOffService _leaveOffService;
    private readonly ApplicationDbContext _context;
    private readonly ILogger<LeaveOffJobService> _logger;

    public LeaveOffJobService(ILeaveOffService leaveOffService, ApplicationDbContext context, ILogger<LeaveOffJobService> logger)
    {
        _leaveOffService = leaveOffService;
        _context = context;
        _logger = logger;
    }

    public async Task RunMonthlyIncrementAsync()
    {
        const string jobKey = "monthly-leaveoff-increment";
        // Stops a second trigger in the same UTC month from adding another day.
        if (await AlreadyRanThisMonth(jobKey))
        {
            return;
        }

        await _leaveOffService.IncrementLeaveOffDaysAsync(1);
        await RecordJobRun(jobKey);
    }

    /// <summary>
    /// Returns false when no row exists. Otherwise both month and year must match the current UTC
    /// date: a last run in March compared with now in April gives false, and a run in April of an
    /// earlier year also gives false.
    /// </summary>
    private async Task<bool> AlreadyRanThisMonth(string jobName)
    {
        var record = await _context.SystemJobHistories
            .FirstOrDefaultAsync(x => x.JobName == jobName);

        if (record == null)
            return false;

        var lastRun = record.LastRunAt;
        var now = DateTime.UtcNow;

        return lastRun.Month == now.Month && lastRun.Year == now.Year;
    }

    /// <summary>
    /// Same lookup, but compares only the year of the last run.
    /// </summary>
    private async Task<bool> AlreadyRanThisYear(string jobName)
    {
        var record = await _context.SystemJobHistories
            .FirstOrDefaultAsync(x => x.JobName == jobName);

        if (record == null)
            return false;

        return record.LastRunAt.Year == DateTime.UtcNow.Year;
    }

    /// <summary>
    /// Keeps one history row per job name: the row is created on the first run and its LastRunAt is
    /// overwritten on later runs.
    /// </summary>
    private async Task RecordJobRun(string jobName)
    {
        var record = await _context.SystemJobHistories
            .FirstOrDefaultAsync(x => x.JobName == jobName);

        if (record == null)
        {
            record = new SystemJobHistory
            {
                JobName = jobName
            };
            _context.SystemJobHistories.Add(record);
        }

        record.LastRunAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        _logger.LogInformation("🕒 Recorded successful run for job {Job}", jobName);
    }
}
