using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings
{
    /// <summary>
    /// מפרש עבור קטגוריה של תצוגה מקדימה של פרויקט
    /// </summary>
    public class ProjectPreviewCategoryProfile : BaseModelProfile<ProjectPreviewCategory, ProjectPreviewCategoryDTO, ProjectPreviewCategoryCreateDTO, ProjectPreviewCategoryUpdateDTO>
    {
        /// <summary>
        /// בנאי עבור קטגוריה של תצוגה מקדימה של פרויקט
        /// </summary>
        public ProjectPreviewCategoryProfile()
        {
            CreateMap<ProjectPreviewCategory, ProjectPreviewCategoryDTO>();
            // IncludeBase applies any member rules configured on the base create map, so shared
            // base fields map the same way for every derived model.
            CreateMap<ProjectPreviewCategoryCreateDTO, ProjectPreviewCategory>().IncludeBase<BaseModelCreateDTO, BaseModel>();
            // The update map takes its base-field rules from the base update map, kept apart from
            // the create rules.
            CreateMap<ProjectPreviewCategoryUpdateDTO, ProjectPreviewCategory>().IncludeBase<BaseModelUpdateDTO, BaseModel>();
        }
    }
}
