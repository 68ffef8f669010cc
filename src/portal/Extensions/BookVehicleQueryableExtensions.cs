/*
 * Narrows a vehicle-request query by whichever filter fields are set, chaining one Where per field
 * so all given conditions must hold together. A null filter returns the query unchanged.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Extensions
{
    public static class BookVehicleQueryableExtensions
    {
        public static IQueryable<BookVehicle> ApplyBookVehicleFilter(this IQueryable<BookVehicle> query, BookVehicleFilterDTO filter)
        {
            if (filter == null) return query;

            // Nothing runs here: each Where only extends the expression tree, and the filter
            // values are read when the query is finally executed.
            if (filter.Type.HasValue)
            {
                query = query.Where(b => b.Type == filter.Type.Value);
            }
            if (filter.Status.HasValue)
            {
                query = query.Where(b => b.Status == filter.Status.Value);
            }
            // Location fields use substring matching, and an empty string counts as unset, so it
            // does not restrict the result.
            if (!string.IsNullOrEmpty(filter.DepartureLocation))
            {
                query = query.Where(b => b.DepartureLocation.Contains(filter.DepartureLocation));
            }
            if (!string.IsNullOrEmpty(filter.ArrivalLocation))
            {
                query = query.Where(b => b.ArrivalLocation.Contains(filter.ArrivalLocation));
            }
            if (filter.DriverId.HasValue)
            {
                query = query.Where(b => b.DriverVehicleBookingId == filter.DriverId.Value);
            }
            if (filter.RegistrantUserId.HasValue)
            {
                query = query.Where(b => b.RegistrantUserId == filter.RegistrantUserId.Value);
            }
            if (filter.ApprovalStatusId.HasValue)
            {
                query = query.Where(b => b.ApprovalStatusId == filter.ApprovalStatusId.Value);
            }
            // Both return bounds are inclusive and can be given separately for an open-ended
            // range.
            if (filter.ReturnedFrom.HasValue)
            {
                query = query.Where(b => b.ReturnedAt >= filter.ReturnedFrom.Value);
            }
            if (filter.ReturnedTo.HasValue)
            {
                query = query.Where(b => b.ReturnedAt <= filter.ReturnedTo.Value);
            }

            return query;
        }
    }
}
