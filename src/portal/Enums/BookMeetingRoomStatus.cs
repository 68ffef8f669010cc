/*
 * Booking states for meeting rooms; Pending is 0, the default value.
 */
namespace portal.Enums
{
    public enum BookMeetingRoomStatus
    {
        Pending,
        Approved,
        Rejected,
        Cancelled,
        Archived
    }
}
