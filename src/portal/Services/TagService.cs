/*
 * Tag service whose create reuses an existing tag with the same name instead of inserting a second
 * one.
 */
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using portal.DTOs;
using portal.Db;
using portal.Models;

namespace portal.Services;

public class TagService : BaseModelWithOnlyIdService<Tag, TagDTO, TagCreateDTO, TagUpdateDTO>, ITagService
{
    public TagService(ApplicationDbContext context, IMapper mapper, ILogger<TagService> logger) : base(context, mapper, logger)
    {
    }
    
    public override async Task<TagDTO> CreateAsync(TagCreateDTO dto)
    {
        // When a tag with this exact name exists, its DTO is returned and nothing is written;
        // otherwise the base create inserts and saves.
        Tag? existed = await _dbSet.FirstOrDefaultAsync(t => t.Name == dto.Name);

        if (existed != null) {
            return _mapper.Map<TagDTO>(existed);
        }
        return await base.CreateAsync(dto);
    }
}
