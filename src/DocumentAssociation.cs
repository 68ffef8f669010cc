using System.ComponentModel.DataAnnotations;
using portal.Models;

/// <summary>
/// EntityType and EntityId together identify the linked record, so the same EntityId can point to
/// different records under different types.
/// </summary>
public class DocumentAssociation : BaseModelWithOnlyId
{
    [Required]
    public int DocumentId { get; set; }
    public Document Document { get; set; } = null!;
    
    public string? DocumentCategory { get; set; }

    /// <summary>
    /// VD: "FuelTank", "Company", "User"...
    /// </summary>
    [Required]
    public string EntityType { get; set; }
    /// <summary>
    /// ID của entity (PK). Với FuelTank có thể là tank.Id 
    /// </summary>
    public int EntityId { get; set; }
    
    public string? EntityCategory { get; set; }
}
