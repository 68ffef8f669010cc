/*
 * Adjusts employees' annual leave balances held on CompanyInfo and records each change as a
 * SystemAdjustment transaction created by "System". IncrementLeaveOffDaysAsync adds a fixed amount
 * in pages of 100 employees ordered by Id, saving and clearing the change tracker after each page.
 * ResetLeaveOffDaysAsync loads all employees at once, sets each balance to an optional carry, and
 * records the difference as one transaction. Both methods skip employees without CompanyInfo.
 */
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.Enums;
using portal.Models;

namespace portal.Jobs;

public class LeaveOffService : ILeaveOffService
{
    private readonly ApplicationDbContext _context;
    private readonly ILogger<LeaveOffService> _logger;

    public LeaveOffService(ApplicationDbContext context, ILogger<LeaveOffService> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Returns the sum of the SaveChangesAsync counts, which counts rows rather than employees.
    /// With a non-zero amount, each employee with CompanyInfo adds an updated CompanyInfo row and a
    /// new transaction, so 150 such employees give 300.
    /// </summary>
    public async Task<int> IncrementLeaveOffDaysAsync(double amount = 1)
    {
        var now = DateTime.UtcNow;
        var totalAffected = 0;
        int batchSize = 100;
        int page = 0;

        while (true)
        {
            var employees = await _context.Employees
                .Include(e => e.CompanyInfo)
                .OrderBy(e => e.Id) // ensure stable ordering
                .Skip(page * batchSize)
                .Take(batchSize)
                .ToListAsync();

            // An empty page ends the loop. Skip-based paging stays consistent because rows are
            // ordered by Id and the loop adds or removes no employees.
            if (!employees.Any()) break;

            foreach (var emp in employees)
            {
                if (emp.CompanyInfo != null)
                {
                    // The amount is a double, so fractional days such as 0.5 are allowed.
                    emp.CompanyInfo.AnnualLeaveTotalDays += amount;

                    _context.AnnualLeaveTransactions.Add(new AnnualLeaveTransaction
                    {
                        EmployeeId = emp.Id,
                        Type = LeaveTransactionType.SystemAdjustment,
                        Amount = amount,
                        Notes = $"Monthly leave increment ({now:yyyy-MM})",
                        CreatedBy = "System"
                    });
                }
            }

            var affected = await _context.SaveChangesAsync();
            totalAffected += affected;

            // Detach tracked entities to free memory
            _context.ChangeTracker.Clear();

            page++;
        }

        _logger.LogInformation("✅ Incremented leave-off by {Amount} for {Count} employees", amount, totalAffected);
        return totalAffected;
    }

    /// <summary>
    /// cutoffDate appears only in the transaction note and does not filter which employees are
    /// reset.
    /// </summary>
    public async Task<int> ResetLeaveOffDaysAsync(DateTime cutoffDate, bool carryOver = false)
    {
        var employees = await _context.Employees
            .Include(e => e.CompanyInfo)
            .ToListAsync();

        foreach (var emp in employees)
        {
            if (emp.CompanyInfo != null)
            {
                double carry = 0;
                if (carryOver)
                {
                    // Example: only allow max carry of 5 days
                    carry = Math.Min(emp.CompanyInfo.AnnualLeaveTotalDays, 5);
                }

                // The transaction takes the balance from its old value to the carry. A balance of
                // 8 with carryOver gives carry 5 and -8 + 5 = -3. A balance of 3 gives carry 3 and
                // 0. Without carryOver, a balance of 8 gives -8.
                var closingDebit = (-1 * emp.CompanyInfo.AnnualLeaveTotalDays) + carry;

                // Reset to carry amount
                emp.CompanyInfo.AnnualLeaveTotalDays = carry;

                _context.AnnualLeaveTransactions.Add(new AnnualLeaveTransaction
                {
                    EmployeeId = emp.Id,
                    Type = LeaveTransactionType.SystemAdjustment,
                    Amount = closingDebit,
                    Notes = $"Annual leave reset on {cutoffDate:yyyy-MM-dd}",
                    CreatedBy = "System"
                });
            }
        }

        // One save covers every employee, and the count it returns is rows written, not employees.
        var affected = await _context.SaveChangesAsync();
        _logger.LogInformation("♻️ Reset leave-off days for {Count} employees", affected);
        return affected;
    }
}
