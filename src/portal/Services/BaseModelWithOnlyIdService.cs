/*
 * Generic CRUD over one Entity Framework DbSet that converts between entity models and read,
 * create and update DTOs through AutoMapper. Each write builds or loads a tracked entity, changes
 * it, calls SaveChangesAsync once and maps the entity back to a read DTO. Lookups that miss return
 * null or false instead of throwing.
 */
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using portal.DTOs;
using portal.Db;
using portal.Models;
using portal.Extensions;

namespace portal.Services;

/// <summary>
/// Fixes the filter type to BaseFilterWithOnlyIdDTO, so derived services whose paged reads need
/// only the base filter can omit it.
/// </summary>
public class BaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO>
    : BaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterWithOnlyIdDTO>, IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterWithOnlyIdDTO>
    where TModel : BaseModelWithOnlyId
    where TReadDTO : BaseModelWithOnlyIdDTO
    where TCreateDTO : BaseModelWithOnlyIdCreateDTO
    where TUpdateDTO : BaseModelWithOnlyIdUpdateDTO
{
    public BaseModelWithOnlyIdService(ApplicationDbContext context, IMapper mapper, ILogger<BaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO>> logger) : base(context, mapper, logger)
    {
    }
}

public class BaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> : IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO>
    where TModel : BaseModelWithOnlyId
    where TReadDTO : BaseModelWithOnlyIdDTO
    where TCreateDTO : BaseModelWithOnlyIdCreateDTO
    where TUpdateDTO : BaseModelWithOnlyIdUpdateDTO
    where TFilterDTO : BaseFilterWithOnlyIdDTO
{
    protected readonly ApplicationDbContext _context;
    /// <summary>
    /// Taken once from the context in the constructor, so every method works on the same set for
    /// TModel.
    /// </summary>
    protected readonly DbSet<TModel> _dbSet;
    protected readonly IMapper _mapper;
    protected readonly ILogger _logger;

    public BaseModelWithOnlyIdService(ApplicationDbContext context, IMapper mapper, ILogger<BaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO>> logger)
    {
        _context = context;
        _dbSet = _context.Set<TModel>();
        _mapper = mapper;
        _logger = logger;
    }

    public virtual async Task<IEnumerable<TReadDTO>> GetAllAsync()
    {
        List<TModel> entities = await _dbSet.ToListAsync();
        return _mapper.Map<IEnumerable<TReadDTO>>(entities);
    }

    public virtual async Task<PagedResponse<TReadDTO>> GetAllAsync(TFilterDTO filter)
    {
        // The whole table is loaded and mapped before ApplyPaginationAsync runs, so paging works
        // in memory over the mapped DTOs rather than inside the database query.
        List<TModel> entities = await _dbSet.ToListAsync();
        IQueryable<TReadDTO> mappedEntities = _mapper.Map<IEnumerable<TReadDTO>>(entities).AsQueryable();
        return await mappedEntities.ApplyPaginationAsync(filter);
    }

    public virtual async Task<TReadDTO> GetByIdAsync(int id)
    {
        // The int id is widened to long, the type that UpdateAsync and DeleteAsync pass straight
        // through; a miss yields a null DTO.
        TModel? entity = await _dbSet.FindAsync((long)id);
        return entity is null ? default! : _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<TReadDTO> CreateAsync(TCreateDTO dto)
    {
        _logger.LogInformation($"Creating: {System.Text.Json.JsonSerializer.Serialize(dto)}");
        TModel entity = _mapper.Map<TModel>(dto);
        _dbSet.Add(entity);
        await _context.SaveChangesAsync();
        // Mapping after the save lets any key the database generated, which SaveChangesAsync
        // copies back onto the entity, appear in the returned DTO.
        return _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<TReadDTO> UpdateAsync(long id, TUpdateDTO dto)
    {
        TModel? entity = await _dbSet.FindAsync(id);
        if (entity is null) return default!;

        _logger.LogInformation($"Updating before: {System.Text.Json.JsonSerializer.Serialize(entity)}");
        // AutoMapper writes the DTO's values onto the tracked entity in place, so the change
        // tracker picks them up on the following save.
        _mapper.Map(dto, entity);
        await _context.SaveChangesAsync();
        return _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<bool> DeleteAsync(long id)
    {
        TModel? entity = await _dbSet.FindAsync(id);
        // An unknown id returns false and leaves nothing to save.
        if (entity is null) return false;

        _dbSet.Remove(entity);
        await _context.SaveChangesAsync();
        return true;
    }
}
