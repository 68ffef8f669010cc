/*
 * Exposes the inherited id-based CRUD endpoints for widget definitions at api/widgetdefinitions,
 * backed by IWidgetService with no added behaviour.
 */
using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers
{
    [ApiController]
    [Route("api/widgetdefinitions")]
    public class WidgetDefinitionsController : BaseModelWithOnlyIdController<WidgetDefinition, WidgetDefinitionDTO, CreateWidgetDefinitionDTO, UpdateWidgetDefinitionDTO>
    {
        public WidgetDefinitionsController(IWidgetService service) : base(service)
        {
        }
    }
}
