using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class WidgetDefinitionDTO : BaseModelWithOnlyIdDTO
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public List<string> RequiredPermissions { get; set; } = new();
}

public class CreateWidgetDefinitionDTO : BaseModelWithOnlyIdCreateDTO
{
    [Required]
    public string Key { get; set; } = null!;
    [Required]
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    public List<string>? RequiredPermissions { get; set; }
}

public class UpdateWidgetDefinitionDTO : BaseModelWithOnlyIdUpdateDTO
{
    public string? Key { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public bool? IsActive { get; set; }
    public List<string>? RequiredPermissions { get; set; }
}
