/*
 * Builds AutoMapper maps for ProjectPreview on top of the base profile.
 */
using AutoMapper;
using portal.DTOs;
using portal.Models;

namespace portal.Mappings;

public class ProjectPreviewProfile : BaseModelProfile<ProjectPreview, ProjectPreviewDTO, ProjectPreviewCreateDTO, ProjectPreviewUpdateDTO>
{
    public ProjectPreviewProfile()
    {
        // Reading copies the image list into the DTO as it is.
        CreateMap<ProjectPreview, ProjectPreviewDTO>()
            .ForMember(d => d.ProjectImageList, o => o.MapFrom(s => s.ProjectImageList));

        // IncludeBase reuses the member settings of the BaseModelCreateDTO to BaseModel map. Both
        // image URLs and the image list are ignored here, so they are never taken from the
        // incoming DTO.
        CreateMap<ProjectPreviewCreateDTO, ProjectPreview>()
            .IncludeBase<BaseModelCreateDTO, BaseModel>()
            .ForMember(d => d.Image_url, o => o.Ignore())
            .ForMember(d => d.Image_public_url, o => o.Ignore())
            .ForMember(d => d.CategoryId, o => o.MapFrom(s => s.CategoryId))
            .ForMember(d => d.ProjectImageList, o => o.Ignore());

        // As with create, it reuses the base update map and ignores the image fields. It also
        // copies only non-null values, so a partial update leaves members that were sent as null
        // unchanged.
        CreateMap<ProjectPreviewUpdateDTO, ProjectPreview>()
            .IncludeBase<BaseModelUpdateDTO, BaseModel>()
            .ForMember(d => d.Image_url, o => o.Ignore())
            .ForMember(d => d.Image_public_url, o => o.Ignore())
            .ForMember(d => d.CategoryId, o => o.MapFrom(s => s.CategoryId))
            .ForMember(d => d.ProjectImageList, o => o.Ignore())
            .ForAllMembers(o => o.Condition((src, dest, val) => val != null));
    }
}
