/*
 * Holds the shapes for a vendor's contact persons. Create requires Name. Update keeps the same
 * length limits but makes every field optional. The filter adds VendorId and text criteria on top
 * of BaseFilterDTO.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class VendorContactPersonalDTO : BaseModelDTO
{
    public string? Name { get; set; }
    public string? Position { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Department { get; set; }
    public string? Notes { get; set; }
}

public class VendorContactPersonalCreateDTO : BaseModelCreateDTO
{
    /// <summary>
    /// By default Required rejects null, empty and whitespace-only strings. MaxLength caps the
    /// length at 200 characters.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string? Name { get; set; }

    [MaxLength(200)]
    public string? Position { get; set; }

    /// <summary>
    /// Only the length of Email is limited. No format attribute applies.
    /// </summary>
    [MaxLength(200)]
    public string? Email { get; set; }

    [MaxLength(50)]
    public string? PhoneNumber { get; set; }

    [MaxLength(200)]
    public string? Department { get; set; }

    [MaxLength(500)]
    public string? Notes { get; set; }
}

public class VendorContactPersonalUpdateDTO : BaseModelUpdateDTO
{
    /// <summary>
    /// Name has no Required in the update shape, so an update may leave it out or null.
    /// </summary>
    [MaxLength(200)]
    public string? Name { get; set; }

    [MaxLength(200)]
    public string? Position { get; set; }

    [MaxLength(200)]
    public string? Email { get; set; }

    [MaxLength(50)]
    public string? PhoneNumber { get; set; }

    [MaxLength(200)]
    public string? Department { get; set; }

    [MaxLength(500)]
    public string? Notes { get; set; }
}

public class VendorContactPersonalFilterDTO : BaseFilterDTO
{
    public Guid? VendorId { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Position { get; set; }
    public string? Department { get; set; }
}
