/*
 * Link row pairing one meeting room with one asset, by ID and navigation.
 */
namespace portal.Models
{
    public class MeetingRoomAsset
    {
        public int MeetingRoomId { get; set; }
        public MeetingRoom MeetingRoom { get; set; }

        public int AssetId { get; set; }
        public Asset Asset { get; set; }
    }
}
