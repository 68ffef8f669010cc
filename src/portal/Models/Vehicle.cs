namespace portal.Models
{
    public class Vehicle : BaseModel
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The licence plate.
        /// </summary>
        public string MainId { get; set; } = string.Empty;
        public int Seats { get; set; }
        public VehicleStatus Status { get; set; }
    }
}
