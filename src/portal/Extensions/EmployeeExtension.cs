/*
 * Builds an Employee query from an EmployeeFilterDTO by chaining one Where per supplied criterion,
 * so every given criterion must match. Text criteria match substrings, and list criteria match
 * when any linked row carries one of the listed ids. The date criteria bound the company start
 * date. A null filter, blank strings and null or empty lists leave the query as it came in.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Models;

namespace portal.Extensions;
public static class EmployeeExtension
{
    public static IQueryable<Employee> ApplyFilters(
        this IQueryable<Employee> query,
        EmployeeFilterDTO filter)
    {
        if (filter == null)
            return query;

        // Search by keyword
        if (!string.IsNullOrWhiteSpace(filter.Keyword))
        {
            // The keyword is lowered once here, and each name or email column is lowered in the
            // expression, making those matches case-insensitive. Phone numbers are compared as
            // stored. A hit in any one of the seven fields is enough.
            var keyword = filter.Keyword.ToLower();
            query = query.Where(e =>
                e.FirstName.ToLower().Contains(keyword) ||
                (e.MiddleName != null && e.MiddleName.ToLower().Contains(keyword)) ||
                e.LastName.ToLower().Contains(keyword) ||
                (e.PersonalInfo.PersonalEmail != null && e.PersonalInfo.PersonalEmail.ToLower().Contains(keyword)) ||
                (e.CompanyInfo != null && e.CompanyInfo.CompanyEmail != null && e.CompanyInfo.CompanyEmail.ToLower().Contains(keyword)) ||
                (e.PersonalInfo.PersonalPhoneNumber != null && e.PersonalInfo.PersonalPhoneNumber.Contains(keyword)) ||
                (e.CompanyInfo != null && e.CompanyInfo.CompanyPhoneNumber != null && e.CompanyInfo.CompanyPhoneNumber.Contains(keyword))
            );
        }


        // Search by specific names
        if (!string.IsNullOrWhiteSpace(filter.FirstName))
        {
            // First and last name filters are case-insensitive substring matches, and both must
            // hold when both are given.
            var firstNameLower = filter.FirstName.ToLower();
            query = query.Where(e => e.FirstName.ToLower().Contains(firstNameLower));
        }

        if (!string.IsNullOrWhiteSpace(filter.LastName))
        {
            var lastNameLower = filter.LastName.ToLower();
            query = query.Where(e => e.LastName.ToLower().Contains(lastNameLower));
        }

        // Filter by supervisor
        if (filter.SupervisorId.HasValue)
        {
            // Exact id matches; giving both supervisor and deputy requires both to match.
            query = query.Where(e => e.SupervisorId == filter.SupervisorId.Value);
        }

        if (filter.DeputySupervisorId.HasValue)
        {
            query = query.Where(e => e.DeputySupervisorId == filter.DeputySupervisorId.Value);
        }

        // Filter by employment contract type
        if (filter.EmploymentContractType.HasValue)
        {
            query = query.Where(e => e.EmploymentContractType == filter.EmploymentContractType.Value);
        }

        // Filter by organization entities (is array)
        if (filter.OrganizationEntityIds != null && filter.OrganizationEntityIds.Any())
        {
            // An employee matches when at least one of its organization links has an id in the
            // list. Ids within one list combine as OR, while this list and the position and group
            // lists combine as AND.
            query = query.Where(e => e.OrganizationEntityEmployees!
                .Any(oee => filter.OrganizationEntityIds.Contains(oee.OrganizationEntityId)));
        }

        // Filter by positions (is array)
        if (filter.PositionIds != null && filter.PositionIds.Any())
        {
            query = query.Where(e => e.EmployeePositions!
                .Any(ep => filter.PositionIds.Contains(ep.PositionId)));
        }

        // Filter by employee groups (is array)
        if (filter.GroupIds != null && filter.GroupIds.Any())
        {
            query = query.Where(e => e.EmployeeGroups!
                .Any(eg => filter.GroupIds.Contains(eg.GroupId)));
        }

        // Filter by start date range
        if (filter.StartDateFrom.HasValue)
        {
            // Both bounds are inclusive, and employees without CompanyInfo drop out as soon as
            // either bound is given. If StartDateTo has a zero time part, a start later that same
            // day is excluded.
            query = query.Where(e => e.CompanyInfo != null &&
                                  e.CompanyInfo.StartDate >= filter.StartDateFrom.Value);
        }

        if (filter.StartDateTo.HasValue)
        {
            query = query.Where(e => e.CompanyInfo != null &&
                                  e.CompanyInfo.StartDate <= filter.StartDateTo.Value);
        }

        // Filter by email (personal and work)
        if (!string.IsNullOrWhiteSpace(filter.Email))
        {
            var emailLower = filter.Email.ToLower();
            // Unlike the keyword search, this looks only at the personal and company email,
            // lowering both sides.
            query = query.Where(e =>
                (e.PersonalInfo.PersonalEmail != null &&
                 e.PersonalInfo.PersonalEmail.ToLower().Contains(emailLower)) ||
                (e.CompanyInfo != null && e.CompanyInfo.CompanyEmail != null &&
                 e.CompanyInfo.CompanyEmail.ToLower().Contains(emailLower)));
        }

        // Filter by phone number (personal and work)
        if (!string.IsNullOrWhiteSpace(filter.PhoneNumber))
        {
            // The phone number is matched unchanged, as a substring of either the personal or the
            // company number.
            query = query.Where(e =>
                (e.PersonalInfo.PersonalPhoneNumber != null &&
                 e.PersonalInfo.PersonalPhoneNumber.Contains(filter.PhoneNumber)) ||
                (e.CompanyInfo != null && e.CompanyInfo.CompanyPhoneNumber != null &&
                 e.CompanyInfo.CompanyPhoneNumber.Contains(filter.PhoneNumber)));
        }

        return query;
    }
}
