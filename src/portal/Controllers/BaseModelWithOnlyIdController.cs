/*
 * Offers the same CRUD surface for entities derived from BaseModelWithOnlyId, backed by
 * IBaseModelWithOnlyIdService. The four-parameter class fixes the filter to
 * BaseFilterWithOnlyIdDTO. Unlike BaseController, Update and Delete bind a long id while GetById
 * binds an int. Create also applies the null-forgiving operator to the created item.
 */
using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers;

public abstract class BaseModelWithOnlyIdController<TModel, TReadDTO, TCreateDTO, TUpdateDTO> : BaseModelWithOnlyIdController<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterWithOnlyIdDTO>
    where TModel : BaseModelWithOnlyId
    where TReadDTO : BaseModelWithOnlyIdDTO
    where TCreateDTO : BaseModelWithOnlyIdCreateDTO
    where TUpdateDTO : BaseModelWithOnlyIdUpdateDTO
{
    protected BaseModelWithOnlyIdController(IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO> service) : base(service)
    {
    }
}

public abstract class BaseModelWithOnlyIdController<
    TModel,
    TReadDTO,
    TCreateDTO,
    TUpdateDTO,
    TFilterDTO>(IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> service) : ApiControllerBase
    where TModel : BaseModelWithOnlyId
    where TReadDTO : BaseModelWithOnlyIdDTO
    where TCreateDTO : BaseModelWithOnlyIdCreateDTO
    where TUpdateDTO : BaseModelWithOnlyIdUpdateDTO
    where TFilterDTO : BaseFilterWithOnlyIdDTO
{
    /// <summary>
    /// This field holds the constructor service, and every action goes through it.
    /// </summary>
    protected readonly IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> _service = service;

    [HttpGet]
    public virtual async Task<ActionResult<IEnumerable<TReadDTO>>> GetAll()
    {
        return Ok(await _service.GetAllAsync());
    }

    [HttpGet("filter")]
    public virtual async Task<ActionResult<PagedResponse<TReadDTO>>> GetAll([FromQuery] TFilterDTO dto)
    {
        return Ok(await _service.GetAllAsync(dto));
    }

    [HttpGet("{id}")]
    public virtual async Task<ActionResult<TReadDTO>> GetById(int id)
    {
        var item = await _service.GetByIdAsync(id);
        if (item == null)
        {
            return NotFound();
        }
        return Ok(item);
    }

    [HttpPost]
    public virtual async Task<ActionResult<TReadDTO>> Create([FromBody] TCreateDTO dto)
    {
        var item = await _service.CreateAsync(dto);
        // The `!` only silences the nullable warning. If CreateAsync returns null, reading
        // `item!.Id` throws a NullReferenceException instead of producing a response.
        return CreatedAtAction(nameof(GetById), new { id = item!.Id }, item);
    }

    /// <summary>
    /// The id binds as a long here and in Delete, but as an int in GetById. A value above
    /// int.MaxValue binds here but not in GetById.
    /// </summary>
    [HttpPut("{id}")]
    public virtual async Task<ActionResult<TReadDTO>> Update(long id, [FromBody] TUpdateDTO dto)
    {
        if (dto == null)
        {
            return BadRequest("Request body is null");
        }

        var item = await _service.UpdateAsync(id, dto);
        if (item == null)
        {
            return NotFound();
        }
        return Ok(item);
    }

    [HttpDelete("{id}")]
    public virtual async Task<ActionResult> Delete(long id)
    {
        // A false result gives 404, and success gives 204 with no body.
        var success = await _service.DeleteAsync(id);
        if (!success)
        {
            return NotFound();
        }
        return NoContent();
    }
}
