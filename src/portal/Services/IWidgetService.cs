/*
 * Extends the id-based CRUD contract for widget definitions with listing all definitions. It also
 * builds widgets for a set of keys, all against one shared context.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IWidgetService : IBaseModelWithOnlyIdService<WidgetDefinition, WidgetDefinitionDTO, CreateWidgetDefinitionDTO, UpdateWidgetDefinitionDTO>
{
    Task<IEnumerable<WidgetDefinitionDTO>> GetAllDefinitionsAsync();
    Task<IEnumerable<Widget>> BuildWidgetsAsync(IEnumerable<string> keys, WidgetContext context);
}
