/*
 * Contract for dashboard data: fetch an overview for one widget type, and read or replace a user's
 * four-slot widget configuration.
 */
using portal.Enums;
using portal.Models;

public interface IDashboardServices
{
    Task<WidgetOverviewResponse> GetWidgetOverview(WidgetType type);
    Task<WidgetConfiguation> GetWidgetConfiguation(string userId);
    Task<WidgetConfiguation> UpdateWidgetConfiguation(string userId, WidgetType type1, WidgetType type2, WidgetType type3, WidgetType type4);
}
