/*
 * Holds the shapes for project previews: bilingual text pairs, year, region, featured flag,
 * category, a thumbnail and a gallery. The read shape returns image URLs and nests the category
 * and gallery DTOs. Create uploads a thumbnail and a list of gallery files, and refers to the
 * category by id. Update changes the gallery as a delta, with files to add and existing image URLs
 * to remove.
 */
using Microsoft.AspNetCore.Http;
using portal.Enums;

namespace portal.DTOs;

public class ProjectPreviewDTO : BaseModelDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    public string? Client_name_vi { get; set; }
    public string? Client_name_en { get; set; }
    public string? Location_vi { get; set; }
    public string? Location_en { get; set; }
    public string? Scope_of_work_vi { get; set; }
    public string? Scope_of_work_en { get; set; }
    public string? Time_vi { get; set; }
    public string? Time_en { get; set; }
    public string? Description_vi { get; set; }
    public string? Description_en { get; set; }
    public string? Image_url { get; set; }
    public string? Image_public_url { get; set; }
    public int Year { get; set; }
    public ProjectRegion Region { get; set; }
    public bool IsFeatured { get; set; }
    public string? ContractValue_vi { get; set; }
    public string? ContractValue_en { get; set; }
    public ProjectPreviewCategoryDTO? Category { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// This starts as an empty list, so a preview with no images serializes as [] rather than null.
    /// </summary>
    public List<ProjectPreviewImageDTO> ProjectImageList { get; set; } = new List<ProjectPreviewImageDTO>();
}

public class ProjectPreviewCreateDTO : BaseModelCreateDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    public string? Client_name_vi { get; set; }
    public string? Client_name_en { get; set; }
    public string? Location_vi { get; set; }
    public string? Location_en { get; set; }
    public string? Scope_of_work_vi { get; set; }
    public string? Scope_of_work_en { get; set; }
    public string? Time_vi { get; set; }
    public string? Time_en { get; set; }
    public string? Description_vi { get; set; }
    public string? Description_en { get; set; }
    public IFormFile? Thumbnail { get; set; }
    public int Year { get; set; }
    public ProjectRegion Region { get; set; }
    public bool IsFeatured { get; set; }
    public string? ContractValue_vi { get; set; }
    public string? ContractValue_en { get; set; }
    public List<IFormFile>? ProjectImages { get; set; }
    /// <summary>
    /// CategoryId is a non-nullable int, so a create request that leaves it out binds 0.
    /// </summary>
    public int CategoryId { get; set; }
    /// <summary>
    /// IsActive defaults to true on create.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class ProjectPreviewUpdateDTO : BaseModelUpdateDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    public string? Client_name_vi { get; set; }
    public string? Client_name_en { get; set; }
    public string? Location_vi { get; set; }
    public string? Location_en { get; set; }
    public string? Scope_of_work_vi { get; set; }
    public string? Scope_of_work_en { get; set; }
    public string? Time_vi { get; set; }
    public string? Time_en { get; set; }
    public string? Description_vi { get; set; }
    public string? Description_en { get; set; }
    public IFormFile? Thumbnail { get; set; }
    /// <summary>
    /// Year, Region and IsFeatured are not nullable. An update that leaves them out binds 0, the
    /// enum's zero value and false, so omission can't be told apart from an explicit value.
    /// CategoryId and IsActive below are nullable instead.
    /// </summary>
    public int Year { get; set; }
    public ProjectRegion Region { get; set; }
    public bool IsFeatured { get; set; }
    public string? ContractValue_vi { get; set; }
    public string? ContractValue_en { get; set; }
    /// <summary>
    /// Gallery changes are split in two. New files go here. Existing images to drop are named by
    /// URL string in RemoveProjectImageUrls, not by image id.
    /// </summary>
    public List<IFormFile>? AddProjectImages { get; set; }
    public List<string>? RemoveProjectImageUrls { get; set; }
    public int? CategoryId { get; set; }
    public bool? IsActive { get; set; }
}
