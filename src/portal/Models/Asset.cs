/*
 * Purchased item with status, serial number and price, belonging to one category by
 * AssetCategoryId and linked to meeting rooms through MeetingRoomAsset rows.
 */
using portal.Enums;

namespace portal.Models
{
    public class Asset : BaseModel
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public string Description { get; set; }
        public AssetStatus Status { get; set; }
        public string SerialNumber { get; set; }
        public DateTime PurchaseDate { get; set; }
        public decimal PurchasePrice { get; set; }

        // Foreign Keys
        public int AssetCategoryId { get; set; }

        // Navigation Properties
        public AssetCategory AssetCategory { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null on a new instance.
        /// </summary>
        public ICollection<MeetingRoomAsset> MeetingRoomAssets { get; set; } = new List<MeetingRoomAsset>();
    }
}
