using portal.DTOs;
using portal.Models;

namespace portal.Mappings
{
    public class WidgetDefinitionProfile : BaseModelWithOnlyIdProfile<WidgetDefinition, WidgetDefinitionDTO, CreateWidgetDefinitionDTO, UpdateWidgetDefinitionDTO>
    {
        public WidgetDefinitionProfile()
        {
            // AutoMapper hands the null-skipping condition an omitted list as an empty one, which
            // would clear the stored permissions; the list is mapped only when it is sent.
            CreateMap<UpdateWidgetDefinitionDTO, WidgetDefinition>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.RequiredPermissions, opt => opt.PreCondition(src => src.RequiredPermissions != null))
                .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
        }
    }
}
