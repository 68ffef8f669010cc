using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services;

/// <summary>
/// Widget definitions, and the widgets built by the provider registered under each key.
/// </summary>
public class WidgetService : BaseModelWithOnlyIdService<WidgetDefinition, WidgetDefinitionDTO, CreateWidgetDefinitionDTO, UpdateWidgetDefinitionDTO>, IWidgetService
{
    private readonly IEnumerable<IWidgetProvider> _providers;

    public WidgetService(ApplicationDbContext context, IMapper mapper, ILogger<WidgetService> logger, IEnumerable<IWidgetProvider> providers) : base(context, mapper, logger)
    {
        _providers = providers;
    }

    public async Task<IEnumerable<WidgetDefinitionDTO>> GetAllDefinitionsAsync()
    {
        var definitions = await _dbSet.Where(w => w.IsActive).OrderBy(w => w.Id).ToListAsync();
        return _mapper.Map<IEnumerable<WidgetDefinitionDTO>>(definitions);
    }

    /// <summary>
    /// Builds, in the order asked, each key that names an active definition and has a provider;
    /// other keys are skipped.
    /// </summary>
    public async Task<IEnumerable<Widget>> BuildWidgetsAsync(IEnumerable<string> keys, WidgetContext context)
    {
        var activeKeys = (await _dbSet.Where(w => w.IsActive).Select(w => w.Key).ToListAsync())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var widgets = new List<Widget>();
        foreach (var key in keys.Where(activeKeys.Contains))
        {
            var provider = _providers.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
            if (provider == null)
                continue;

            var widget = await provider.BuildWidgetAsync(context);
            if (widget != null)
                widgets.Add(widget);
        }
        return widgets;
    }
}
