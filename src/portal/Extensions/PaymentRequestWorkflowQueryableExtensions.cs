/*
 * Narrows a PaymentRequestWorkflow query by the filter's optional vendor, currency, amount and
 * creation-date criteria. Each given criterion adds a Where, so all must hold. A null filter
 * returns the query unchanged.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Models;

namespace portal.Extensions;

public static class PaymentRequestWorkflowQueryableExtensions
{
    public static IQueryable<PaymentRequestWorkflow> ApplyFilter(
        this IQueryable<PaymentRequestWorkflow> query,
        PaymentRequestWorkflowFilterDTO filter)
    {
        if (filter == null)
            return query;

        if (filter.VendorId.HasValue)
            query = query.Where(w => w.VendorId == filter.VendorId);

        // Currency is a case-insensitive substring match, so a filter of usd matches a stored USD.
        if (!string.IsNullOrWhiteSpace(filter.Currency))
            query = query.Where(w => w.Currency.ToLower().Contains(filter.Currency.ToLower()));

        // Amount and creation-date bounds are inclusive on both ends.
        if (filter.MinAmount.HasValue)
            query = query.Where(w => w.Amount >= filter.MinAmount.Value);

        if (filter.MaxAmount.HasValue)
            query = query.Where(w => w.Amount <= filter.MaxAmount.Value);

        if (filter.CreatedFrom.HasValue)
            query = query.Where(w => w.CreatedAt >= filter.CreatedFrom.Value);

        if (filter.CreatedTo.HasValue)
            query = query.Where(w => w.CreatedAt <= filter.CreatedTo.Value);

        return query;
    }
}
