using System.ComponentModel.DataAnnotations;
using portal.Enums;

namespace portal.DTOs;

public class BookVehicleDTO : BaseModelDTO
{
    public string? MainId { get; set; }
    public BookVehicleType Type { get; set; }
    public BookVehicleStatus Status { get; set; }
    public int RegistrantUserId { get; set; }
    public string? RegistrantUserName { get; set; }
    public int VehicleId { get; set; }
    public string? VehicleName { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string DepartureLocation { get; set; } = string.Empty;
    public string ArrivalLocation { get; set; } = string.Empty;
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public List<string> Guests { get; set; } = new();
    public bool IsPrivate { get; set; }
    public List<int> EmployeeIds { get; set; } = new();
    public List<string> EmployeeNames { get; set; } = new();
    public int? ApprovedById { get; set; }
    public string? ApprovedByName { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string? ApproveNote { get; set; }
    public string? RejectReason { get; set; }
    public string? CancelReason { get; set; }
    public int? DriverId { get; set; }
    public string? DriverName { get; set; }
    public string? ExternalDriverName { get; set; }
}

public class BookVehicleCreateDTO : BaseModelCreateDTO
{
    public BookVehicleType Type { get; set; }
    [Required]
    public int RegistrantUserId { get; set; }
    [Required]
    public int VehicleId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    [Required]
    public string DepartureLocation { get; set; } = null!;
    [Required]
    public string ArrivalLocation { get; set; } = null!;
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public List<string>? Guests { get; set; }
    public bool IsPrivate { get; set; }
    public List<int>? EmployeeIds { get; set; }
}

/// <summary>
/// Every field is optional: a field left out keeps its stored value.
/// </summary>
public class BookVehicleUpdateDTO : BaseModelUpdateDTO
{
    public BookVehicleType? Type { get; set; }
    public int? VehicleId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string? DepartureLocation { get; set; }
    public string? ArrivalLocation { get; set; }
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public List<string>? Guests { get; set; }
    public bool? IsPrivate { get; set; }
    public List<int>? EmployeeIds { get; set; }
}

/// <summary>
/// Offset paging: with neither Skip nor Take the first page comes back.
/// </summary>
public class BookVehicleFilterDTO : BaseFilterDTO
{
    public int Skip { get; set; } = 0;
    public int Take { get; set; } = 20;
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public int? VehicleId { get; set; }
    public BookVehicleType? Type { get; set; }
    public BookVehicleStatus? Status { get; set; }
    public string? DepartureLocation { get; set; }
    public string? ArrivalLocation { get; set; }
    public int? RegistrantUserId { get; set; }
}

public class ApproveRideDTO
{
    public int? DriverId { get; set; }
    public string? ExternalDriverName { get; set; }
    public string? Note { get; set; }
}

public class RejectRideDTO
{
    public string? Reason { get; set; }
}
