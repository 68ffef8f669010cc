/*
 * Checks Hangfire's stored recurring jobs and re-registers the whole set through JobRegistry when
 * an expected job is missing or its stored job type can no longer be resolved. The job list is
 * read once from the current JobStorage connection. The required IDs are checked in order, and the
 * loop stops at the first problem, because one call to RegisterRecurringJobs recreates every job.
 */
using Hangfire;
using Hangfire.Storage;
using System;
using System.Linq;

namespace portal.Jobs
{
    public static class JobEnsurer
    {
    public static void EnsureRecurringJobsExist()
    {
        using var connection = JobStorage.Current.GetConnection();
        var jobs = connection.GetRecurringJobs();

        var requiredJobIds = new[]
        {
            "debug-admin-leave-increment",
            "monthly-leaveoff-increment"
        };

        bool mustRegister = false;

        foreach (var id in requiredJobIds)
        {
            var found = jobs.FirstOrDefault(j => j.Id == id);
            if (found == null)
            {
                Console.WriteLine($"[Hangfire] 🆕 Missing job '{id}' — will re-register all.");
                mustRegister = true;
                break;
            }

            // check if job type still exists in code
            if (!TypeExists(found.Job?.Type?.AssemblyQualifiedName))
            {
                Console.WriteLine($"[Hangfire] ⚠️ Job '{id}' references missing type '{found.Job?.Type?.FullName}'. Removing...");
                // Drops the entry whose type cannot be resolved before re-registration recreates
                // it.
                RecurringJob.RemoveIfExists(id);
                mustRegister = true;
                break;
            }
        }

        if (mustRegister)
        {
            Console.WriteLine("[Hangfire] 🔁 Re-registering recurring jobs...");
            JobRegistry.RegisterRecurringJobs();
        }
    }

    /// <summary>
    /// Returns false for a null or blank name and for a name that does not resolve. With
    /// throwOnError false, GetType returns null for a missing type, and the catch turns any
    /// exception it still raises into false.
    /// </summary>
    private static bool TypeExists(string? fullTypeName)
    {
        if (string.IsNullOrWhiteSpace(fullTypeName)) 
            return false;

        try
        {
            return Type.GetType(fullTypeName, throwOnError: false) != null;
        }
        catch
        {
            return false; // assembly no longer present
        }
    }
    }
}
