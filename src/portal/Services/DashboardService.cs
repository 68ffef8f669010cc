/*
 * Builds and keeps each user's widget dashboard in step with their permissions, then turns it into
 * the columns the page shows. GetUserDashboardAsync loads or creates the stored layout. It filters
 * active widget definitions by the current user's permissions, adds allowed widgets the user
 * lacks, drops disallowed ones and saves. BuildDashboardAsync calls it, asks the widget service to
 * build each widget by key, and groups the results by column in Order sequence.
 * SaveUserDashboardAsync and ResetUserDashboardAsync replace the stored list outright; the next
 * GetUserDashboardAsync call then brings it back in line with permissions.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using portal.DTOs;
using portal.Db;
using portal.Models;

namespace portal.Services
{
    public class DashboardService : IDashboardService
    {
        private readonly ApplicationDbContext _db;
        private readonly IWidgetService _widgetService;
        private readonly ICurrentUserContext _current;
        private readonly ILogger<DashboardService> _logger;

        public DashboardService(
            ApplicationDbContext db,
            IWidgetService widgetService,
            ICurrentUserContext current,
            ILogger<DashboardService> logger)
        {
            _db = db;
            _widgetService = widgetService;
            _current = current;
            _logger = logger;
        }

        /// <summary>
        /// Lấy dashboard của user, nếu chưa có thì tạo default layout từ các widget được phép.
        /// </summary>
        public async Task<UserDashboardDTO> GetUserDashboardAsync(int userId)
        {
            // 🔹 1. Lấy dashboard hiện tại
            var dashboard = await _db.UserDashboards
                .FirstOrDefaultAsync(x => x.UserId == userId);

            // Logs the whole dashboard entity as JSON, which is null when the user has none yet.
            _logger.LogInformation("[DashboardService] Fetching dashboard for user {UserId}: {Dashboard}", userId, JsonSerializer.Serialize(dashboard));

            // 🔹 2. Lấy quyền hiện tại
            var permissions = _current.Permissions;

            // 🔹 3. Lấy tất cả widget active, rồi lọc thủ công theo permission
            var allDefs = await _db.WidgetDefinitions
                .Where(w => w.IsActive)
                .ToListAsync();

            // A definition is allowed when it needs no permission (null or empty list) or when any
            // one of its required permissions matches a current permission, ignoring case; it does
            // not need all of them.
            var allowedDefs = allDefs.Where(def =>
                def.RequiredPermissions == null ||
                def.RequiredPermissions.Count == 0 ||
                def.RequiredPermissions.Any(req =>
                    permissions.Any(p =>
                        p.Equals(req, StringComparison.OrdinalIgnoreCase)
                    )
                )
            ).ToList();


            _logger.LogInformation("[DashboardService] Allowed widget definitions for user: {AllowedDefs}", JsonSerializer.Serialize(allowedDefs));

            // 🔹 4. Nếu chưa có dashboard → tạo mới
            if (dashboard == null)
            {
                // Lays widgets out row by row across four columns: for example, index 5 gives
                // ColumnIndex 1 and Order 2.
                var widgetsDefault = allowedDefs
                    .Select((def, i) => new UserDashboardWidget
                    {
                        WidgetKey = def.Key,
                        ColumnIndex = i % 4,
                        Order = (i / 4) + 1
                    }).ToList();

                dashboard = new UserDashboard
                {
                    UserId = userId,
                    Widgets = widgetsDefault
                };

                _db.UserDashboards.Add(dashboard);
                // The new dashboard is saved before the DTO is built, so dashboard.Id holds the
                // stored key.
                await _db.SaveChangesAsync();
            }
            else
            {
                // 🔸 5. Tự đồng bộ widget mới nếu user có quyền
                var existingKeys = dashboard.Widgets.Select(w => w.WidgetKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Widget keys are compared ignoring case, so a definition whose key differs from a
                // stored key only in case is not added again.
                foreach (var def in allowedDefs.Where(d => !existingKeys.Contains(d.Key)))
                {
                    // Both values come from the count before this Add. With 6 widgets already
                    // present, the new one goes to column 2 with Order 2. Removal runs only after
                    // this loop, so the new places count widgets that may be removed next, and
                    // gaps can remain.
                    dashboard.Widgets.Add(new UserDashboardWidget
                    {
                        WidgetKey = def.Key,
                        ColumnIndex = dashboard.Widgets.Count % 4,
                        Order = (dashboard.Widgets.Count / 4) + 1
                    });
                }

                // 🔸 6. Xoá widget không còn được phép
                dashboard.Widgets.RemoveAll(w =>
                    !allowedDefs.Any(d => d.Key.Equals(w.WidgetKey, StringComparison.OrdinalIgnoreCase))
                );

                // Saves any additions and removals together; this also runs when nothing changed.
                await _db.SaveChangesAsync();
            }

            // 🔹 7. Trả về DTO
            return new UserDashboardDTO
            {
                Id = dashboard.Id,
                UserId = dashboard.UserId,
                Widgets = dashboard.Widgets
                    .OrderBy(w => w.ColumnIndex)
                    .ThenBy(w => w.Order)
                    .Select(w => new UserDashboardWidgetDTO
                    {
                        WidgetKey = w.WidgetKey,
                        ColumnIndex = w.ColumnIndex,
                        Order = w.Order
                    }).ToList()
            };
        }

        /// <summary>
        /// Xây dashboard hoàn chỉnh cho user: lấy layout -> build widgets -> group by column.
        /// </summary>
        public async Task<List<DashboardColumnDTO>> BuildDashboardAsync(int userId)
        {
            // The layout is synced and saved first, so widgets built below reflect current
            // permissions.
            var dashboard = await GetUserDashboardAsync(userId);
            _logger.LogInformation("[DashboardService] Building dashboard for user {UserId} with layout: {Layout}", userId, JsonSerializer.Serialize(dashboard));
            // The context carries the user id as EmployeeId and today's UTC date, not local time.
            var context = new WidgetContext
            {
                EmployeeId = userId,
                Today = DateOnly.FromDateTime(DateTime.UtcNow),
            };
            // Builds every widget in one call from the keys alone; column and order are applied
            // afterwards from the layout.
            var widgets = await _widgetService.BuildWidgetsAsync(dashboard.Widgets.Select(w => w.WidgetKey).ToList(), context);
            _logger.LogInformation("[DashboardService] Built {Count} widgets for user {UserId}, widgets: {Widgets}", widgets.Count(), userId, JsonSerializer.Serialize(widgets));
             // Only columns that hold at least one layout entry appear. A column whose keys all
             // fail to match still appears, with an empty Widgets list.
             var groups = dashboard.Widgets
            .GroupBy(w => w.ColumnIndex)
            .Select(group =>
            {
                var builtList = new List<Widget>();
                foreach (var refWidget in group.OrderBy(w => w.Order))
                {
                    // Takes the first built widget whose key matches, ignoring case. A layout key
                    // with no built widget is logged and skipped rather than failing the column.
                    var built = widgets
                        .FirstOrDefault(b =>
                            string.Equals(b.Key, refWidget.WidgetKey, StringComparison.OrdinalIgnoreCase));
                    if (built != null)
                    {
                        builtList.Add(built);
                        _logger.LogInformation("[DashboardService] ✅ Matched widget '{Key}' to column {Column}",
                            built.Key, group.Key);
                    }
                    else
                    {
                        _logger.LogWarning("[DashboardService] ⚠️ No built widget found for key '{Key}' in column {Column}",
                            refWidget.WidgetKey, group.Key);
                    }
                }

                return new DashboardColumnDTO
                {
                    ColumnIndex = group.Key,
                    Widgets = builtList
                };
            })
            .OrderBy(c => c.ColumnIndex)
            .ToList();

            _logger.LogInformation("[DashboardService] Grouped widgets into {groups}", JsonSerializer.Serialize(groups));

            return groups;
        }

        /// <summary>
        /// Lưu layout mới cho user.
        /// </summary>
        public async Task SaveUserDashboardAsync(int userId, List<UserDashboardWidgetDTO> widgets)
        {
            var dashboard = await _db.UserDashboards
                .FirstOrDefaultAsync(x => x.UserId == userId);

            // Saving for a user without a dashboard creates one, unlike ResetUserDashboardAsync.
            if (dashboard == null)
            {
                dashboard = new UserDashboard
                {
                    UserId = userId,
                    Widgets = new List<UserDashboardWidget>()
                };
                _db.UserDashboards.Add(dashboard);
            }

            // Replaces the whole list with the DTOs as given. Keys are not checked against
            // permissions here; the next GetUserDashboardAsync drops disallowed ones.
            dashboard.Widgets = widgets.Select(w => new UserDashboardWidget
            {
                WidgetKey = w.WidgetKey,
                ColumnIndex = w.ColumnIndex,
                Order = w.Order
            }).ToList();

            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Reset layout user theo các widget đang active.
        /// </summary>
        public async Task ResetUserDashboardAsync(int userId)
        {
            var dashboard = await _db.UserDashboards
                .FirstOrDefaultAsync(x => x.UserId == userId);

            // Resetting a user with no stored dashboard does nothing; the default layout is
            // created on their next GetUserDashboardAsync call.
            if (dashboard == null)
                return;

            var defaultDefs = await _db.WidgetDefinitions
                .Where(w => w.IsActive)
                .ToListAsync();

            // Uses every active definition, with no permission filter, and the same four-column
            // row-by-row placement as a new dashboard.
            dashboard.Widgets = defaultDefs
                .Select((w, i) => new UserDashboardWidget
                {
                    WidgetKey = w.Key,
                    ColumnIndex = i % 4,
                    Order = (i / 4) + 1
                }).ToList();

            await _db.SaveChangesAsync();
        }
    }
}
