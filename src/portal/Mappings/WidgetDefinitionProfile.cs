using portal.DTOs;
using portal.Models;

namespace portal.Mappings
{
    public class WidgetDefinitionProfile : BaseModelWithOnlyIdProfile<WidgetDefinition, WidgetDefinitionDTO, CreateWidgetDefinitionDTO, UpdateWidgetDefinitionDTO>
    {
    }
}
