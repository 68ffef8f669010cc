using System.Linq.Expressions;
using System.Reflection;
using portal.DTOs;
using portal.Extensions;

namespace portal.Attributes;

/// <summary>
/// Filtering and sorting by naming convention, for StandardQueryExtensions. A filter field narrows
/// by the read DTO's field of the same name (text: contains, case-insensitive; else: equal); a
/// field named XFrom or XMin is a lower bound of X, XTo or XMax an upper bound, both inclusive.
/// Fields left null, the paging and sorting fields, and fields with no such DTO field are skipped.
/// </summary>
public static class GenericQueryExtensions
{
    private static readonly (string Suffix, bool Lower)[] RangeSuffixes =
        { ("From", true), ("Min", true), ("To", false), ("Max", false) };

    public static IQueryable<TDto> ApplyGenericFiltering<TDto, TFilter>(this IQueryable<TDto> query, TFilter filter)
        where TFilter : BaseFilterDTO
    {
        foreach (var field in filter.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.DeclaringType == typeof(BaseFilterDTO) || field.DeclaringType == typeof(FilterDTO))
                continue;
            var value = field.GetValue(filter);
            if (value == null)
                continue;

            var x = Expression.Parameter(typeof(TDto), "x");
            Expression? condition = null;
            var target = FindProperty<TDto>(field.Name);
            if (target != null)
            {
                var member = Expression.Property(x, target);
                if (target.PropertyType == typeof(string))
                {
                    var lower = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;
                    var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) })!;
                    condition = Expression.AndAlso(
                        Expression.NotEqual(member, Expression.Constant(null, typeof(string))),
                        Expression.Call(Expression.Call(member, lower), contains,
                            Expression.Constant(value.ToString()!.ToLower())));
                }
                else if (IsComparable(target.PropertyType, field.PropertyType))
                {
                    condition = Expression.Equal(member, Expression.Constant(value, target.PropertyType));
                }
            }
            else
            {
                foreach (var (suffix, isLower) in RangeSuffixes)
                {
                    if (!field.Name.EndsWith(suffix) || field.Name.Length == suffix.Length)
                        continue;
                    var bounded = FindProperty<TDto>(field.Name[..^suffix.Length]);
                    if (bounded == null || !IsComparable(bounded.PropertyType, field.PropertyType))
                        break;
                    var member = Expression.Property(x, bounded);
                    var bound = Expression.Constant(value, bounded.PropertyType);
                    condition = isLower
                        ? Expression.GreaterThanOrEqual(member, bound)
                        : Expression.LessThanOrEqual(member, bound);
                    break;
                }
            }

            if (condition != null)
                query = query.Where(Expression.Lambda<Func<TDto, bool>>(condition, x));
        }

        return query;
    }

    /// <summary>
    /// Orders by the DTO field named in SortBy (any case), else by Id, so pages stay stable.
    /// </summary>
    public static IQueryable<TDto> ApplyGenericSorting<TDto, TFilter>(this IQueryable<TDto> query, TFilter filter)
        where TFilter : BaseFilterDTO
    {
        var property = (string.IsNullOrWhiteSpace(filter.SortBy) ? null : FindProperty<TDto>(filter.SortBy))
            ?? FindProperty<TDto>("Id");
        return property == null ? query : query.OrderByProperty(property, filter.SortDesc);
    }

    private static PropertyInfo? FindProperty<T>(string name) =>
        typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    private static bool IsComparable(Type target, Type field) =>
        (Nullable.GetUnderlyingType(target) ?? target) == (Nullable.GetUnderlyingType(field) ?? field);
}
