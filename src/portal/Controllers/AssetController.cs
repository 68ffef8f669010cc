/*
 * Adds an availability check to the generic asset CRUD endpoints. It also puts the "Asset.manage"
 * policy on create and update. List, filter, get-by-id and delete keep the base behaviour and
 * carry no extra policy here.
 */
using Microsoft.AspNetCore.Mvc;
using portal.Authorizations;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers;

public class AssetController(IAssetService assetService) : BaseController<Asset, AssetDTO, AssetCreateDTO, AssetUpdateDTO, AssetFilterDTO>(assetService)
{
    /// <summary>
    /// This is the same service instance the base class gets. It is kept under the IAssetService
    /// type because the base `_service` field has the generic interface type, which has no
    /// IsAvailableAsync.
    /// </summary>
    private readonly IAssetService _assetService = assetService;

    /// <summary>
    /// Kiểm tra tài sản có khả dụng trong khoảng thời gian chỉ định không.
    /// </summary>
    /// <param name="assetId">Id tài sản cần kiểm tra</param>
    /// <param name="fromUtc">Thời điểm bắt đầu (UTC)</param>
    /// <param name="toUtc">Thời điểm kết thúc (UTC)</param>
    /// <param name="excludeBookingId">Id booking hiện tại (dùng khi sửa, để loại trừ chính booking đó)</param>
    [HttpGet("{assetId}/is-available")]
    public async Task<ActionResult<bool>> IsAvailable(
        int assetId,
        [FromQuery] DateTimeOffset fromUtc,
        [FromQuery] DateTimeOffset toUtc,
        [FromQuery] int? excludeBookingId = null)
    {
        // The controller passes the window and the optional booking id to the service unchanged. A
        // null excludeBookingId excludes no booking. The boolean always comes back as 200, whether
        // it is true or false.
        var available = await _assetService.IsAvailableAsync(assetId, fromUtc, toUtc, excludeBookingId);
        return Ok(available);
    }

    /// <summary>
    /// These overrides only add the policy attribute and then delegate to the base methods, so the
    /// service calls and status codes stay the base ones.
    /// </summary>
    [AuthorizeControllerPolicy("Asset.manage")]
    public override Task<ActionResult<AssetDTO>> Create([FromBody] AssetCreateDTO dto) => base.Create(dto);

    [AuthorizeControllerPolicy("Asset.manage")]
    public override Task<ActionResult<AssetDTO>> Update(int id, [FromBody] AssetUpdateDTO dto) => base.Update(id, dto);
}
