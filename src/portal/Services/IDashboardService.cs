/*
 * Declares per-user dashboard operations, all keyed by user id: read, build columns, save widgets,
 * reset.
 */
using portal.DTOs;

namespace portal.Services;

public interface IDashboardService
{
    Task<UserDashboardDTO> GetUserDashboardAsync(int userId);
    Task<List<DashboardColumnDTO>> BuildDashboardAsync(int userId);
    Task SaveUserDashboardAsync(int userId, List<UserDashboardWidgetDTO> widgets);
    Task ResetUserDashboardAsync(int userId);
}
