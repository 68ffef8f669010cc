/*
 * Attempt states from Draft (0) through Expired (4), in declared order.
 */
namespace portal.Enums
{
    public enum AttemptStatus
    {
        Draft,
        Submitted,
        Graded,
        Reviewed,
        Expired
    }
}
