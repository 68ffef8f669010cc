/*
 * Provides vehicle CRUD at api/vehicles for authenticated callers. It takes the generic endpoints
 * from BaseController and overrides create, update and delete so that a BusinessException from
 * IVehicleService becomes a 400 with a message body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers
{
    /// <summary>
    /// Applies to every action, including the inherited ones.
    /// </summary>
    [Authorize]
    [Route("api/vehicles")]
    public class VehicleController : BaseController<Vehicle, VehicleDTO, VehicleCreateDTO, VehicleUpdateDTO, BaseFilterDTO>
    {
        private readonly IVehicleService _service;
        public VehicleController(IVehicleService service) : base(service)
        {
            _service = service;
        }
        [HttpPost]
        public override async Task<ActionResult<VehicleDTO>> Create([FromBody] VehicleCreateDTO dto)
        {
            try
            {
                var result = await _service.CreateAsync(dto);
                // Responds 201 pointing at GetById for the new vehicle.
                return CreatedAtAction(nameof(GetById), new { id = result.Id }, result);
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{id}")]
        public override async Task<ActionResult<VehicleDTO>> Update(int id, [FromBody] VehicleUpdateDTO dto)
        {
            try
            {
                var result = await _service.UpdateAsync(id, dto);
                // A null result from UpdateAsync signals an unknown id.
                if (result == null)
                    return NotFound();
                return Ok(result);
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpDelete("{id}")]
        public override async Task<ActionResult> Delete(int id)
        {
            try
            {
                // DeleteAsync returns false when nothing was deleted, which gives 404; success
                // gives 204 with no body, and a business rule refusing the delete gives 400.
                var result = await _service.DeleteAsync(id);
                if (!result)
                    return NotFound();
                return NoContent();
            }
            catch (BusinessException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
    }
}
