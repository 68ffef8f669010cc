using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Extensions;
using portal.Models;

namespace portal.Services;

/// <summary>
/// Fixes the filter type to BaseFilterDTO, for services that need no custom filter.
/// </summary>
public class BaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO>
    : BaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterDTO>, IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO>
    where TModel : BaseModel
    where TReadDTO : BaseModelDTO
    where TCreateDTO : BaseModelCreateDTO
    where TUpdateDTO : BaseModelUpdateDTO
{
    public BaseService(ApplicationDbContext context, IMapper mapper, ILogger logger) : base(context, mapper, logger)
    {
    }
}

/// <summary>
/// Generic CRUD over one DbSet of BaseModel entities.
/// </summary>
public class BaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> : IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO>
    where TModel : BaseModel
    where TReadDTO : BaseModelDTO
    where TCreateDTO : BaseModelCreateDTO
    where TUpdateDTO : BaseModelUpdateDTO
    where TFilterDTO : BaseFilterDTO
{
    protected readonly ApplicationDbContext _context;
    protected readonly DbSet<TModel> _dbSet;
    protected readonly IMapper _mapper;
    protected readonly ILogger _logger;

    public BaseService(ApplicationDbContext context, IMapper mapper, ILogger logger)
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

    /// <summary>
    /// The date bounds run in the database; the other filter fields, the sort and the page run
    /// over the mapped DTOs.
    /// </summary>
    public virtual async Task<PagedResponse<TReadDTO>> GetAllAsync(TFilterDTO filter)
    {
        List<TModel> entities = await _dbSet.ApplyBaseFilter(filter, _logger).ToListAsync();
        IQueryable<TReadDTO> dtos = _mapper.Map<List<TReadDTO>>(entities).AsQueryable()
            .ApplyStandardQueryDTO(filter);
        return await dtos.ApplyPaginationAsync(filter);
    }

    public virtual async Task<TReadDTO> GetByIdAsync(int id)
    {
        TModel? entity = await _dbSet.FindAsync(id);
        return entity is null ? default! : _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<TReadDTO> CreateAsync(TCreateDTO dto)
    {
        TModel entity = _mapper.Map<TModel>(dto);
        _dbSet.Add(entity);
        await _context.SaveChangesAsync();
        return _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<TReadDTO> UpdateAsync(int id, TUpdateDTO dto)
    {
        TModel? entity = await _dbSet.FindAsync(id);
        if (entity is null) return default!;

        _mapper.Map(dto, entity);
        await _context.SaveChangesAsync();
        return _mapper.Map<TReadDTO>(entity);
    }

    public virtual async Task<bool> DeleteAsync(int id)
    {
        TModel? entity = await _dbSet.FindAsync(id);
        if (entity is null) return false;

        _dbSet.Remove(entity);
        await _context.SaveChangesAsync();
        return true;
    }
}
