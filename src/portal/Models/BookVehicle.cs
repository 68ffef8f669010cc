using portal.Enums;

namespace portal.Models
{
    public class BookVehicle : BaseModel
    {
        public string? MainId { get; set; }
        public BookVehicleType Type { get; set; }
        public BookVehicleStatus Status { get; set; }

        public int RegistrantUserId { get; set; }
        public Employee RegistrantUser { get; set; } = null!;

        public int VehicleId { get; set; }
        public Vehicle Vehicle { get; set; } = null!;

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string DepartureLocation { get; set; } = string.Empty;
        public string ArrivalLocation { get; set; } = string.Empty;
        public string? Reason { get; set; }
        public string? Note { get; set; }
        public List<string> Guests { get; set; } = new();
        public bool IsPrivate { get; set; }

        /// <summary>
        /// The passengers.
        /// </summary>
        public List<BookVehicleEmployee> BookVehicleEmployees { get; set; } = new();

        /// <summary>
        /// Who approved or rejected the booking, and when.
        /// </summary>
        public int? ApprovedById { get; set; }
        public Employee? ApprovedBy { get; set; }
        public DateTime? ApprovedAt { get; set; }
        public string? ApproveNote { get; set; }
        public string? RejectReason { get; set; }
        public string? CancelReason { get; set; }

        /// <summary>
        /// An employee drives, or a driver from outside named by ExternalDriverName.
        /// </summary>
        public int? DriverId { get; set; }
        public Employee? Driver { get; set; }
        public string? ExternalDriverName { get; set; }
    }

    /// <summary>
    /// A passenger of a booking.
    /// </summary>
    public class BookVehicleEmployee
    {
        public int Id { get; set; }
        public int BookVehicleId { get; set; }
        public BookVehicle BookVehicle { get; set; } = null!;
        public int EmployeeId { get; set; }
        public Employee Employee { get; set; } = null!;
    }
}
