/*
 * Serves the signed-in employee's dashboard: it reads, saves and resets a stored widget layout,
 * and returns a dashboard that IDashboardService assembles per column. Every action resolves the
 * employee through ICurrentUserContext.EmployeeId, so layouts are always read and written for the
 * caller's own id.
 */
using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers
{
    [ApiController]
    [Route("api/dashboard")]
    public class DashboardController : ControllerBase
    {
        private readonly IDashboardService _dashboardService;
        private readonly ICurrentUserContext _currentUser;

        public DashboardController(IDashboardService dashboardService, ICurrentUserContext currentUser)
        {
            _dashboardService = dashboardService;
            _currentUser = currentUser;
        }

        // GET: /api/dashboard/layout
        // Trả về bố cục dashboard đã lưu của user hiện tại
        [HttpGet("layout")]
        public async Task<IActionResult> GetLayout()
        {
            // Returns the stored layout, unlike GetDashboard, which asks the service to build the
            // column view.
            var dashboard = await _dashboardService.GetUserDashboardAsync(_currentUser.EmployeeId);
            return Ok(dashboard);
        }

        // POST: /api/dashboard/layout
        // Lưu bố cục dashboard tùy chỉnh của user hiện tại
        [HttpPost("layout")]
        public async Task<IActionResult> SaveLayout([FromBody] CreateOrUpdateDashboardDTO dto)
        {
            // An empty widget list is rejected as well as a missing one, so clearing a layout has
            // to go through reset.
            if (dto?.Widgets == null || dto.Widgets.Count == 0)
            {
                return BadRequest("Layout data is missing or invalid.");
            }

            await _dashboardService.SaveUserDashboardAsync(_currentUser.EmployeeId, dto.Widgets);
            return Ok(new { success = true });
        }
        [HttpPost("layout/{userId}")]
        public async Task<IActionResult> SaveLayoutForUser(int userId, [FromBody] CreateOrUpdateDashboardDTO dto)
        {
            // The route id must equal the caller's own EmployeeId, so a caller with EmployeeId 7
            // posting to layout/8 gets 403; once the ids match, the save behaves exactly like
            // SaveLayout.
            if (userId != _currentUser.EmployeeId)
            {
                return Forbid();
            }
            if (dto?.Widgets == null || dto.Widgets.Count == 0)
            {
                return BadRequest("Layout data is missing or invalid.");
            }

            await _dashboardService.SaveUserDashboardAsync(userId, dto.Widgets);
            return Ok(new { success = true });
        }

        // POST: /api/dashboard/reset
        // Đặt lại bố cục dashboard mặc định cho user
        [HttpPost("reset")]
        public async Task<IActionResult> ResetLayout()
        {
            await _dashboardService.ResetUserDashboardAsync(_currentUser.EmployeeId);
            return Ok(new { success = true });
        }

        // GET: /api/dashboard
        // Trả về dashboard dựng cho user hiện tại
        [HttpGet]
        public async Task<ActionResult<List<DashboardColumnDTO>>> GetDashboard()
        {
            // The service builds the columns on each request from the employee id alone.
            var dashboard = await _dashboardService.BuildDashboardAsync(_currentUser.EmployeeId);
            return Ok(dashboard);
        }
    }
}
