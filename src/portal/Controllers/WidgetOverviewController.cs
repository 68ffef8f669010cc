/*
 * Exposes three dashboard endpoints that pass query values straight to the injected dashboard
 * service and return its result with a 200 response. Only the update endpoint checks the caller's
 * identity and translates service errors.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using portal.Enums;
using portal.Models;

namespace portal.Controllers;

public class WidgetOverviewController : ControllerBase
{

    private readonly IDashboardServices _dashboardServices;

    public WidgetOverviewController(IDashboardServices dashboardServices)
    {
        _dashboardServices = dashboardServices;
    }

    [HttpGet("/api/dashboard/get-widgets")]
    public async Task<ActionResult<WidgetOverviewResponse>> GetWidgets(WidgetType type)
    {
        var response = await _dashboardServices.GetWidgetOverview(type);
        return Ok(response);
    }
    /// <summary>
    /// Unlike the update endpoint, this read passes userId through without comparing it to the
    /// caller's claims.
    /// </summary>
    [HttpGet("/api/dashboard/get-widget-configuration")]
     public async Task<ActionResult<WidgetConfiguation>> GetWidgetConfiguration(string userId)
    {
        var response = await _dashboardServices.GetWidgetConfiguation(userId);
        return Ok(response);
    }
    [HttpPost("/api/dashboard/update-widget-configuration")]
     public async Task<ActionResult<WidgetConfiguation>> UpdateWidgetConfiguration(string userId,WidgetType type1,WidgetType type2,WidgetType type3,WidgetType type4)
    {
        // A userId that differs from the caller's name-identifier claim gets 403 before the
        // service is touched, so a user can only rewrite their own layout.
        if (userId != User.FindFirst(ClaimTypes.NameIdentifier)?.Value)
        {
            return Forbid();
        }
        try
        {
            // Only ArgumentException from the service is turned into a 400 carrying its message;
            // any other exception propagates out of the action.
            var response = await _dashboardServices.UpdateWidgetConfiguation(userId,type1,type2,type3,type4);
            return Ok(response);
        }
        catch (ArgumentException ex)
        {
            // A repeated widget type is the caller's mistake.
            return BadRequest(new { message = ex.Message });
        }
    }

}
