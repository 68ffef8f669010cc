using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class VehicleDTO : BaseModelDTO
{
    public string Name { get; set; } = string.Empty;
    public string MainId { get; set; } = string.Empty;
    public int Seats { get; set; }
    public VehicleStatus Status { get; set; }
}

/// <summary>
/// Create takes the licence plate as LicensePlate; VehicleProfile stores it as MainId.
/// </summary>
public class VehicleCreateDTO : BaseModelCreateDTO
{
    [Required]
    public string Name { get; set; } = null!;
    [Required]
    public string LicensePlate { get; set; } = null!;
    public int Seats { get; set; }
    public VehicleStatus Status { get; set; }
}

public class VehicleUpdateDTO : BaseModelUpdateDTO
{
    public string? Name { get; set; }
    public string? MainId { get; set; }
    public int? Seats { get; set; }
    public VehicleStatus? Status { get; set; }
}
