using portal.Enums;

namespace portal.Models
{
    public class MeetingRoom : BaseModel
    {
        public string Name { get; set; } = string.Empty;
        public string Location { get; set; } = string.Empty;
        public int Seats { get; set; }
        public MeetingRoomStatus Status { get; set; }
    }

    public class BookMeetingRoom : BaseModel
    {
        public string? Title { get; set; }
        public int RoomId { get; set; }
        public MeetingRoom Room { get; set; } = null!;
        public int OrganizerId { get; set; }
        public Employee Organizer { get; set; } = null!;
        public DateTimeOffset StartUtc { get; set; }
        public DateTimeOffset EndUtc { get; set; }
        public BookMeetingRoomStatus Status { get; set; }
    }
}
