/*
 * Exposes REST endpoints for vehicle bookings, reusing BaseController's generic CRUD but
 * overriding create, update and listing so that a BusinessException from IBookVehicleService
 * becomes a 400 with a message body. It adds workflow actions: approve and reject, both gated by
 * the bookvehicles.assign.all policy, and cancel, which needs an identified caller. Every action
 * passes straight to the injected service, which is held in its own typed field as well as being
 * given to the base class.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using portal.Authorizations;
using portal.DTOs;
using portal.Models;
using portal.Services;
using System.Security.Claims;

namespace portal.Controllers
{
    /// <summary>
    /// The [controller] token is the class name without the Controller suffix, so the trailing s
    /// gives the route api/BookVehicles.
    /// </summary>
    [Route("api/[controller]s")]
    public class BookVehicleController : BaseController<BookVehicle, BookVehicleDTO, BookVehicleCreateDTO, BookVehicleUpdateDTO, BookVehicleFilterDTO>
    {
        private readonly ILogger<BookVehicleController> _logger;
        private readonly IBookVehicleService _service;
        public BookVehicleController(IBookVehicleService service, ILogger<BookVehicleController> logger) : base(service)
        {
            _logger = logger;
            _service = service;
        }

        [HttpPost]
        public override async Task<ActionResult<BookVehicleDTO>> Create([FromBody] BookVehicleCreateDTO dto)
        {
            try
            {
                var created = await _service.CreateAsync(dto);
                // Responds 201 with a Location header built from GetById and the new booking's Id.
                return CreatedAtAction(nameof(GetById), new { id = created.Id }, created);
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
        [HttpPut("{id}")]
        public override async Task<ActionResult<BookVehicleDTO>> Update(int id, [FromBody] BookVehicleUpdateDTO dto)
        {
            try
            {
                var updated = await _service.UpdateAsync(id, dto);
                // A null result from UpdateAsync means no booking has that id, so the response is
                // 404 rather than 200.
                if (updated == null) return NotFound();
                return Ok(updated);
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Served at GET api/BookVehicles/filter, with the filter and paging values bound from the
        /// query string.
        /// </summary>
        [HttpGet("filter")]
        public override async Task<ActionResult<PagedResponse<BookVehicleDTO>>> GetAll(
    [FromQuery] BookVehicleFilterDTO dto)
        {
            var result = await _service.GetAllAsync(dto);
            return Ok(result);
        }
        [HttpPut("{bookingId}/approve")]
        [AuthorizeControllerPolicy("bookvehicles.assign.all")]
        public async Task<IActionResult> Approve(int bookingId, [FromBody] ApproveRideDTO dto)
        {
            try
            {
                // Exactly one driver source is allowed, either an internal DriverId or an external
                // name; a whitespace-only name counts as absent, so DriverId 5 with a name of " "
                // passes both checks.
                if (!dto.DriverId.HasValue && string.IsNullOrWhiteSpace(dto.ExternalDriverName))
                    return BadRequest("Phải chọn tài xế hoặc nhập tên tài xế ngoài công ty.");

                if (dto.DriverId.HasValue && !string.IsNullOrWhiteSpace(dto.ExternalDriverName))
                    return BadRequest("Chỉ chọn 1: DriverId hoặc ExternalDriverName.");

                await _service.ApproveAsync(bookingId, dto);
                return Ok();
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{id}/reject")]
        [AuthorizeControllerPolicy("bookvehicles.assign.all")]
        public async Task<ActionResult<BookVehicleDTO>> Reject(int id, [FromBody] RejectRideDTO dto)
        {
            // There is no BusinessException handler here, so an exception raised by RejectAsync
            // leaves this action.
            var rejected = await _service.RejectAsync(id, dto);
            return Ok(rejected);
        }

        [HttpPut("{id}/cancel")]
        public async Task<ActionResult<BookVehicleDTO>> Cancel(int id, [FromBody] RejectRideDTO dto)
        {
            // Cancellation goes ahead only when the caller carries a NameIdentifier claim;
            // otherwise an exception is thrown instead of a result being returned.
            var sub = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (sub == null)
                throw new UnauthorizedAccessException("Không nhận diện được người dùng. Vui lòng đăng nhập lại.");
            var cancelled = await _service.CancelAsync(id, dto);
            return Ok(cancelled);
        }
    }
}
