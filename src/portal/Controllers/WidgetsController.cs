/*
 * Lets clients list the available widget definitions and fetch built widget data for one key or
 * for a comma-separated batch. Both fetch paths build a WidgetContext from the caller's EmployeeId
 * and today's UTC date, then pass a key list to IWidgetService.BuildWidgetsAsync, so a single-key
 * request is simply a one-element batch.
 */
using Microsoft.AspNetCore.Mvc;
using portal.Models;
using portal.Services;

namespace portal.Controllers
{
    [ApiController]
    [Route("api/widgets")]
    public class WidgetsController : ControllerBase
    {
        private readonly IWidgetService _widgetService;
        private readonly ICurrentUserContext _currentUser;

        public WidgetsController(IWidgetService widgetService, ICurrentUserContext currentUser)
        {
            _widgetService = widgetService;
            _currentUser = currentUser;
        }

        // GET /api/widgets  => trả về danh sách định nghĩa widget available
        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            var list = await _widgetService.GetAllDefinitionsAsync();
            return Ok(list);
        }

        // GET /api/widgets/{key}  => lấy bundle cho 1 widget
        [HttpGet("{key}")]
        public async Task<IActionResult> GetOne(string key)
        {
            // Today is taken from the UTC clock, so near midnight it can differ from the caller's
            // local date.
            var ctx = new WidgetContext
            {
                EmployeeId = _currentUser.EmployeeId,
                Today = DateOnly.FromDateTime(DateTime.UtcNow)
            };

            var data = await _widgetService.BuildWidgetsAsync(new List<string> { key }, ctx);

            if (data == null)
                return NotFound($"Widget '{key}' not found or inactive.");

            return Ok(data);
        }

        // GET /api/widgets/batch?keys=a,b,c
        [HttpGet("batch")]
        public async Task<IActionResult> GetMany([FromQuery] string keys)
        {
            if (string.IsNullOrWhiteSpace(keys))
            {
                return BadRequest("Keys are required. Example: ?keys=leave-request,workflows");
            }

            // Blank segments are dropped and spaces trimmed, so "a, ,b " becomes [a, b]; input
            // made only of commas passes the blank check above but yields an empty array.
            var parts = keys.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            var ctx = new WidgetContext
            {
                EmployeeId = _currentUser.EmployeeId,
                Today = DateOnly.FromDateTime(DateTime.UtcNow)
            };

            var result = await _widgetService.BuildWidgetsAsync(parts, ctx);

            return Ok(result);
        }
    }
}
