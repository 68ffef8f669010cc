/*
 * Checks the Hangfire leave jobs and the annual-leave reset against the shared database. One test
 * reads Hangfire storage to confirm that both recurring jobs were registered at start. Another
 * triggers the monthly job through Hangfire, polls the job-history table until a run is recorded,
 * and compares balances and transactions. The third calls the reset service directly.
 * AddCompanyInfo and Balances seed and read annual-leave totals for this class's 7xx employees.
 */
using Hangfire;
using Hangfire.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using portal.Enums;
using portal.Jobs;
using portal.Models;

namespace Portal.Tests;

[Collection("portal")]
public class JobTests(PortalFactory factory)
{
    /// <summary>
    /// Adds the employees first through their own context, then saves company-info rows with the
    /// given leave totals on this one.
    /// </summary>
    private Task AddCompanyInfo(params (int EmployeeId, double Days)[] balances) => factory.WithDb(async db =>
    {
        await factory.AddEmployees(balances.Select(b => b.EmployeeId).ToArray());
        db.Set<EmployeeCompanyInfo>().AddRange(balances.Select(b => new EmployeeCompanyInfo { EmployeeId = b.EmployeeId, AnnualLeaveTotalDays = b.Days }));
        await db.SaveChangesAsync();
    });

    /// <summary>
    /// Maps employee id to leave total; ids without a company-info row are absent from the result.
    /// </summary>
    private Task<Dictionary<int, double>> Balances(params int[] ids) => factory.WithDb(db => db.Set<EmployeeCompanyInfo>()
        .Where(c => ids.Contains(c.EmployeeId)).ToDictionaryAsync(c => c.EmployeeId, c => c.AnnualLeaveTotalDays));

    [Fact]
    public async Task Both_recurring_jobs_are_registered_at_start_in_one_time_zone()
    {
        using var connection = factory.Services.GetRequiredService<JobStorage>().GetConnection();
        var jobs = connection.GetRecurringJobs().ToDictionary(j => j.Id);

        // The debug job runs every minute; the monthly job also names its method.
        Assert.Equal((Cron.Minutely(), nameof(DebugLeaveOffJobService)), (jobs["debug-admin-leave-increment"].Cron, jobs["debug-admin-leave-increment"].Job.Type.Name));
        var monthly = jobs["monthly-leaveoff-increment"];
        Assert.Equal((Cron.Monthly(), nameof(LeaveOffJobService), nameof(LeaveOffJobService.RunMonthlyIncrementAsync)),
            (monthly.Cron, monthly.Job.Type.Name, monthly.Job.Method.Name));
        // Both jobs must carry the same time zone id.
        Assert.Equal(jobs["debug-admin-leave-increment"].TimeZoneId, monthly.TimeZoneId);
    }

    [Fact]
    public async Task The_monthly_job_adds_a_day_once_a_month_to_each_employee_with_company_info()
    {
        // Starts from an empty job history, so the triggered run below is the first one it
        // records.
        await factory.WithDb(db => db.SystemJobHistories.ExecuteDeleteAsync());
        // 703 gets no company info and must receive no increment.
        await AddCompanyInfo((701, 2), (702, 0.5));
        await factory.AddEmployees(703);

        // TriggerJob only enqueues the job on Hangfire's server, so this polls up to 120 times at
        // 500 ms, about a minute, for a history row stamped at or after `after`, and fails the
        // test otherwise.
        async Task RunAndWait(DateTime after)
        {
            RecurringJob.TriggerJob("monthly-leaveoff-increment");
            for (var i = 0; i < 120; i++)
            {
                if (await factory.WithDb(db => db.SystemJobHistories.AnyAsync(h => h.JobName == "monthly-leaveoff-increment" && h.LastRunAt >= after)))
                    return;
                await Task.Delay(500);
            }
            Assert.Fail("the monthly job did not run");
        }

        await RunAndWait(DateTime.UtcNow);
        // Each balance rises by one: 2 becomes 3 and 0.5 becomes 1.5.
        Assert.Equal(new Dictionary<int, double> { [701] = 3, [702] = 1.5 }, await Balances(701, 702));
        var transactions = await factory.WithDb(db => db.AnnualLeaveTransactions.Where(t => t.EmployeeId >= 701 && t.EmployeeId <= 703).ToListAsync());
        Assert.Equal(new[] { 701, 702 }, transactions.Select(t => t.EmployeeId).Order());
        Assert.All(transactions, t => Assert.Equal((LeaveTransactionType.SystemAdjustment, 1.0, "System"), (t.Type, t.Amount, t.CreatedBy)));

        // A second run in the same month, called directly, changes no balance and adds no
        // transaction.
        using (var scope = factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<LeaveOffJobService>().RunMonthlyIncrementAsync();
        Assert.Equal(new Dictionary<int, double> { [701] = 3, [702] = 1.5 }, await Balances(701, 702));
        Assert.Equal(2, await factory.WithDb(db => db.AnnualLeaveTransactions.CountAsync(t => t.EmployeeId >= 701 && t.EmployeeId <= 703)));
    }

    [Fact]
    public async Task The_reset_empties_the_balance_or_carries_at_most_five_days()
    {
        await AddCompanyInfo((711, 8), (712, 3));
        using var scope = factory.Services.CreateScope();
        var leaveOff = scope.ServiceProvider.GetRequiredService<ILeaveOffService>();

        // With carry-over, 8 days are capped at 5 through one transaction of -3, while 3 days are
        // kept.
        await leaveOff.ResetLeaveOffDaysAsync(new DateTime(2027, 2, 1), carryOver: true);
        Assert.Equal(new Dictionary<int, double> { [711] = 5, [712] = 3 }, await Balances(711, 712));
        var debit = await factory.WithDb(db => db.AnnualLeaveTransactions.SingleAsync(t => t.EmployeeId == 711));
        // The note carries the reset date in year-month-day form.
        Assert.Equal((-3.0, "Annual leave reset on 2027-02-01"), (debit.Amount, debit.Notes));

        // Without carry-over, every balance goes to zero.
        await leaveOff.ResetLeaveOffDaysAsync(new DateTime(2028, 2, 1));
        Assert.Equal(new Dictionary<int, double> { [711] = 0, [712] = 0 }, await Balances(711, 712));
    }
}
