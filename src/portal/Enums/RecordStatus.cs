/*
 * Record states from Draft (0) to Archived (5), with Deleted at 4.
 */
namespace portal.Enums {
    public enum RecordStatus {
        Draft,
        Published,
        Active,
        Inactive,
        Deleted,
        Archived,
    }
}
