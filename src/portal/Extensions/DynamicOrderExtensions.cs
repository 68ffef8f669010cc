/*
 * Sorts a queryable by a property chosen at run time. It builds the lambda x => x.Property and
 * invokes Queryable.OrderBy or OrderByDescending through reflection.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace portal.Extensions;

public static class DynamicOrderExtensions
{
    public static IQueryable<T> OrderByProperty<T>(
        this IQueryable<T> source,
        PropertyInfo property,
        bool desc
    )
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        // The property must belong to T or one of its base types; otherwise Expression.Property
        // throws ArgumentException.
        var propertyAccess = Expression.Property(parameter, property);
        var lambda = Expression.Lambda(propertyAccess, parameter);

        // Chọn OrderBy hoặc OrderByDescending
        var methodName = desc ? "OrderByDescending" : "OrderBy";

        // The two-parameter overload is the one without a comparer; closing it over T and the
        // property type matches the lambda built above.
        var method = typeof(Queryable)
            .GetMethods()
            .First(m => m.Name == methodName && m.GetParameters().Length == 2)
            .MakeGenericMethod(typeof(T), property.PropertyType);

        // Uses OrderBy, not ThenBy, so the new ordering becomes the primary one in place of any
        // earlier sort.
        return (IQueryable<T>)method.Invoke(null, new object[] { source, lambda })!;
    }
}
