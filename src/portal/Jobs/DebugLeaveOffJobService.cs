/*
 * Logs a heartbeat line with the current UTC time so that each scheduled run shows up in the logs.
 * JobRegistry schedules it every minute.
 */
using Microsoft.Extensions.Logging;

namespace portal.Jobs;

public class DebugLeaveOffJobService
{
    private readonly portal.Db.ApplicationDbContext _context;
    private readonly ILogger<DebugLeaveOffJobService> _logger;

    public DebugLeaveOffJobService(portal.Db.ApplicationDbContext context, ILogger<DebugLeaveOffJobService> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task IncrementAdminLeaveAsync()
    {
        _logger.LogInformation("✅ [DEBUG JOB] Scheduler is alive! Time: {Time}", DateTime.UtcNow);
        // Nothing is awaited here. The completed task only satisfies the async signature.
        await Task.CompletedTask;
    }
}
