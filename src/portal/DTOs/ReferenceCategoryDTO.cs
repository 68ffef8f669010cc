/*
 * Holds the shapes for reference categories, which form a tree through ParentId. The read shape
 * nests child categories and codes. These types don't derive from the base DTO classes. Create and
 * update rely on data annotation limits that model validation enforces.
 */
using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class ReferenceCategoryDTO
{
    public int Id { get; set; }
    public string Code { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public string? Color { get; set; }
    public int? ParentId { get; set; }
    public string? PathCache { get; set; }
    public string Domain { get; set; } = "General";
    public bool IsActive { get; set; }
    /// <summary>
    /// Children and Codes start as null! and are not lists. They stay null unless whatever builds
    /// the DTO fills them, so readers must allow for null.
    /// </summary>
    public List<ReferenceCategoryDTO> Children { get; set; } = null!;
    public List<ReferenceCodeDTO> Codes { get; set; } = null!;
}

public class CreateReferenceCategoryDTO
{
    [Required, MaxLength(100)]
    public string Code { get; set; } = null!;

    [Required, MaxLength(200)]
    public string Name { get; set; } = null!;

    [MaxLength(500)]
    public string? Description { get; set; }

    [MaxLength(50)]
    public string? Color { get; set; }

    public int? ParentId { get; set; }

    /// <summary>
    /// When the request leaves Domain out, it defaults to "General". Its limit is 50 characters.
    /// </summary>
    [MaxLength(50)]
    public string Domain { get; set; } = "General";
}

public class UpdateReferenceCategoryDTO
{
    [Required, MaxLength(100)]
    public string Code { get; set; } = null!;

    [Required, MaxLength(200)]
    public string Name { get; set; } = null!;

    [MaxLength(500)]
    public string? Description { get; set; }

    [MaxLength(50)]
    public string? Color { get; set; }

    public int? ParentId { get; set; }
    /// <summary>
    /// IsActive is not nullable, so an update that leaves it out binds false.
    /// </summary>
    public bool IsActive { get; set; }

    [MaxLength(50)]
    public string Domain { get; set; } = "General";
}
