/*
 * Registers the two recurring Hangfire jobs, a per-minute debug heartbeat and a monthly leave
 * increment. Both schedules are evaluated in the SE Asia Standard Time zone.
 */
using Hangfire;
using System;

namespace portal.Jobs
{
    public static class JobRegistry
    {
    public static void RegisterRecurringJobs()
    {
        // This lookup sits outside the try, so an unknown zone ID throws to the caller instead of
        // being logged.
        var seAsiaTimeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");

        try
        {
            // 🔁 Ensure clean re-creation
            RecurringJob.RemoveIfExists("debug-admin-leave-increment");
            RecurringJob.AddOrUpdate<DebugLeaveOffJobService>(
                "debug-admin-leave-increment",
                x => x.IncrementAdminLeaveAsync(),
                Cron.Minutely(),
                new RecurringJobOptions { TimeZone = seAsiaTimeZone }
            );

            // Cron.Monthly fires at 00:00 on the 1st in SE Asia time (UTC+7), which is 17:00 UTC
            // on the previous month's last day.
            RecurringJob.RemoveIfExists("monthly-leaveoff-increment");
            // Once a month; RunMonthlyIncrementAsync itself skips a month that already ran.
            RecurringJob.AddOrUpdate<LeaveOffJobService>(
                "monthly-leaveoff-increment",
                x => x.RunMonthlyIncrementAsync(),
                Cron.Monthly(),
                new RecurringJobOptions { TimeZone = seAsiaTimeZone }
            );
        }
        catch (Exception ex)
        {
            // The error is written to the console and swallowed, so the caller gets no exception.
            Console.WriteLine($"[Hangfire] ❌ Error registering jobs: {ex.Message}");
        }
    }
    }
}
