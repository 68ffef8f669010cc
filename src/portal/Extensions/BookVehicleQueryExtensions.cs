/*
 * Narrows a BookVehicle query by the optional criteria in a BookVehicleFilterDTO. Each supplied
 * criterion adds one more Where, so all of them must hold together.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Models;

namespace portal.Extensions;

public static class BookVehicleQueryExtensions
{
    public static IQueryable<BookVehicle> ApplyBookVehicleFilter(
        this IQueryable<BookVehicle> q,
        BookVehicleFilterDTO filter)
    {
        if (filter.Type.HasValue)
            q = q.Where(x => x.Type == filter.Type);

        if (filter.Status.HasValue)
            q = q.Where(x => x.Status == filter.Status);

        if (!string.IsNullOrWhiteSpace(filter.DepartureLocation))
            q = q.Where(x => x.DepartureLocation!.Contains(filter.DepartureLocation));

        if (!string.IsNullOrWhiteSpace(filter.ArrivalLocation))
            q = q.Where(x => x.ArrivalLocation!.Contains(filter.ArrivalLocation));

        if (filter.RegistrantUserId.HasValue)
            q = q.Where(x => x.RegistrantUserId == filter.RegistrantUserId);

        // The time window applies only when both ends are given. Strict comparisons test for
        // overlap: a booking from 9 to 11 matches a 10-to-12 window. A booking ending exactly at
        // 10 does not, since from < EndDate fails.
        if (filter.From.HasValue && filter.To.HasValue)
        {
            var from = filter.From.Value;
            var to   = filter.To.Value;
            q = q.Where(x => x.StartDate < to && from < x.EndDate); // overlap
        }

        return q;
    }
}
