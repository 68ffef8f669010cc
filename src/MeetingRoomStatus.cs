/// <summary>
/// States a meeting room can be in; Available is 0, the default value.
/// </summary>
public enum MeetingRoomStatus
{
    Available,
    UnderMaintenance,
    OutOfService,
    Archived,
    Other,
}
