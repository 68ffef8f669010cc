/*
 * Holds the read, create and update shapes for news items, with Vietnamese and English text in
 * paired _vi/_en fields. The read shape carries stored image URLs. Create and update carry an
 * uploaded Thumbnail file instead. IFormFile properties bind from multipart form data, not a JSON
 * body.
 */
using Microsoft.AspNetCore.Http;
using portal.Enums;

namespace portal.DTOs;

public class NewsDTO : BaseModelDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    public NewsType Type { get; set; }
    public string? Summary_vi { get; set; }
    public string? Summary_en { get; set; }
    public string? Content_vi { get; set; }
    public string? Content_en { get; set; }
    public string? Image_url { get; set; }
    public string? Image_public_url { get; set; }
    public bool IsActive { get; set; }
}

public class NewsCreateDTO : BaseModelCreateDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    public NewsType Type { get; set; }
    public string? Summary_vi { get; set; }
    public string? Summary_en { get; set; }
    public string? Content_vi { get; set; }
    public string? Content_en { get; set; }
    public IFormFile? Thumbnail { get; set; }
    /// <summary>
    /// IsActive defaults to true, so a create request that leaves it out makes an active item.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class NewsUpdateDTO : BaseModelUpdateDTO
{
    public string? Title_vi { get; set; }
    public string? Title_en { get; set; }
    /// <summary>
    /// Type is not nullable, so an update that leaves it out binds the enum's zero value.
    /// </summary>
    public NewsType Type { get; set; }
    public string? Summary_vi { get; set; }
    public string? Summary_en { get; set; }
    public string? Content_vi { get; set; }
    public string? Content_en { get; set; }
    public IFormFile? Thumbnail { get; set; }
    /// <summary>
    /// IsActive is nullable here, so an update can leave it out. It then binds as null rather than
    /// false.
    /// </summary>
    public bool? IsActive { get; set; }
}
