/*
 * Vehicle booking states, with the same members and order as BookMeetingRoomStatus.
 */
namespace portal.Enums
{
    public enum BookVehicleStatus
    {
        Pending,
        Approved,
        Rejected,
        Cancelled,
        Archived
    }
}
