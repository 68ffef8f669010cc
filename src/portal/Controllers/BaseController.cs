/*
 * Maps HTTP verbs onto one IBaseService: list all, paged filter, get by id, create, update and
 * delete. The five-parameter class holds the endpoints. The four-parameter class fixes the filter
 * type to BaseFilterDTO, so entities with no custom filter reuse the same routes. Service results
 * decide the status code: null from get or update and false from delete become 404, and create
 * returns 201 with a link to GetById.
 */
using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers;

/// <summary>
/// The service is passed straight to the five-parameter base. For that to compile, the
/// four-parameter service interface must convert to the five-parameter one with BaseFilterDTO.
/// </summary>
public abstract class BaseController<TModel, TReadDTO, TCreateDTO, TUpdateDTO> : BaseController<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterDTO>
    where TModel : BaseModel
    where TReadDTO : BaseModelDTO
    where TCreateDTO : BaseModelCreateDTO
    where TUpdateDTO : BaseModelUpdateDTO
{
    protected BaseController(IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO> service) : base(service)
    {
    }

}
public abstract class BaseController<
    TModel,
    TReadDTO,
    TCreateDTO,
    TUpdateDTO,
    TFilterDTO>(IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> service) : ApiControllerBase
    where TModel : BaseModel
    where TReadDTO : BaseModelDTO
    where TCreateDTO : BaseModelCreateDTO
    where TUpdateDTO : BaseModelUpdateDTO
    where TFilterDTO : BaseFilterDTO
{
    protected readonly IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> _service = service;

    [HttpGet]
    public virtual async Task<ActionResult<IEnumerable<TReadDTO>>> GetAll()
    {
        var items = await _service.GetAllAsync();
        return Ok(items);
    }

    /// <summary>
    /// This shares the name GetAll with the parameterless action. The two differ only by the
    /// "filter" route segment, so GET on the root and GET on "filter" don't clash. The filter binds
    /// from the query string.
    /// </summary>
    [HttpGet("filter")]
    public virtual async Task<ActionResult<PagedResponse<TReadDTO>>> GetAll([FromQuery] TFilterDTO dto)
    {
        var items = await _service.GetAllAsync(dto);
        return Ok(items);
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
        // The Location link is built from nameof(GetById) and an anonymous object with an `id`
        // member. Renaming GetById or its `id` parameter stops the link from resolving.
        return CreatedAtAction(nameof(GetById), new { id = item.Id }, item);
    }

    [HttpPut("{id}")]
    public virtual async Task<ActionResult<TReadDTO>> Update(int id, [FromBody] TUpdateDTO dto)
    {
        // A missing body gives 400 before the service is called.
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
    public virtual async Task<ActionResult> Delete(int id)
    {
        var success = await _service.DeleteAsync(id);
        // A false result means nothing was deleted and gives 404. Success gives 204 with no body.
        if (!success)
        {
            return NotFound();
        }
        return NoContent();
    }
}
