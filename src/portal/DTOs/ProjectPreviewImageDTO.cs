/*
 * Holds the shapes for single gallery images of a project preview. The read shape returns the
 * stored and public URLs. Create and update take an uploaded file plus the owning
 * ProjectPreviewId.
 */
using Microsoft.AspNetCore.Http;

namespace portal.DTOs;

public class ProjectPreviewImageDTO : BaseModelDTO
{
    public string? Image_url { get; set; }
    public string? Image_public_url { get; set; }
    public int ProjectPreviewId { get; set; }
}

public class ProjectPreviewImageCreateDTO : BaseModelCreateDTO
{
    public IFormFile? Image { get; set; }
    /// <summary>
    /// The owning id is a non-nullable int, so leaving it out binds 0.
    /// </summary>
    public int ProjectPreviewId { get; set; }
}

public class ProjectPreviewImageUpdateDTO : BaseModelUpdateDTO
{
    public IFormFile? Image { get; set; }
    public int ProjectPreviewId { get; set; }
}
