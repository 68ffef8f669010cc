/*
 * Course states from Draft (0) through Pending and Published to Archived (3).
 */
namespace portal.Enums
{
    public enum CourseStatus
    {
        Draft,
        Pending,
        Published,
        Archived
    }
}
