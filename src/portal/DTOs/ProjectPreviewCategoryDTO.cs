/*
 * Holds the read, create and update shapes for project preview categories: bilingual names, a slug
 * and a display order.
 */
namespace portal.DTOs;

public class ProjectPreviewCategoryDTO : BaseModelDTO
{
    public string? Name_vi { get; set; }
    public string? Name_en { get; set; }
    public string? Slug { get; set; }
    public int DisplayOrder { get; set; }
}

public class ProjectPreviewCategoryCreateDTO : BaseModelCreateDTO
{
    public string? Name_vi { get; set; }
    public string? Name_en { get; set; }
    public string? Slug { get; set; }
    public int DisplayOrder { get; set; }
}

public class ProjectPreviewCategoryUpdateDTO : BaseModelUpdateDTO
{
    public string? Name_vi { get; set; }
    public string? Name_en { get; set; }
    public string? Slug { get; set; }
    /// <summary>
    /// DisplayOrder is nullable only in the update shape, so omitting it there gives null. On
    /// create, a missing value binds as 0.
    /// </summary>
    public int? DisplayOrder { get; set; }
}
