/*
 * Meeting room booking kinds: Partner (0), Investor (1) and Internal (2).
 */
namespace portal.Enums
{
    public enum BookMeetingRoomType
    {
        Partner,
        Investor,
        Internal,
    }
}
