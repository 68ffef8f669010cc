/*
 * Builds one widget from a context under a string key; the built widget may be null.
 */
using portal.Models;

namespace portal.Services;

public interface IWidgetProvider
{
    string Key { get; }
    Task<Widget?> BuildWidgetAsync(WidgetContext context);
}
