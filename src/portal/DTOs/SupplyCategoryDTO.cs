/*
 * Read and create shapes for a supply category; only the read shape derives from BaseModelDTO, and
 * Name is the one required input.
 */
using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class SupplyCategoryDTO : BaseModelDTO
{
    public string Name { get; set; }
    public string? Description { get; set; }
}

public class SupplyCategoryCreateDTO
{
    [Required]
    public string Name { get; set; }
    public string? Description { get; set; }
}
