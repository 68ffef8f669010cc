using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;

namespace portal.Services;

public class AssetService : BaseService<Asset, AssetDTO, AssetCreateDTO, AssetUpdateDTO, AssetFilterDTO>, IAssetService
{
    public AssetService(ApplicationDbContext context, IMapper mapper, ILogger<AssetService> logger) : base(context, mapper, logger)
    {
    }

    /// <summary>
    /// Loads what the DTO shows: the category and the meeting rooms that hold the asset.
    /// </summary>
    private IQueryable<Asset> AssetGraph() => _dbSet
        .Include(a => a.AssetCategory)
        .Include(a => a.MeetingRoomAssets)
            .ThenInclude(m => m.MeetingRoom);

    public override async Task<IEnumerable<AssetDTO>> GetAllAsync()
    {
        return _mapper.Map<IEnumerable<AssetDTO>>(await AssetGraph().ToListAsync());
    }

    /// <summary>
    /// MeetingRoomId narrows by the asset's meeting rooms; the other fields go through the generic
    /// filtering of the DTOs.
    /// </summary>
    public override async Task<PagedResponse<AssetDTO>> GetAllAsync(AssetFilterDTO filter)
    {
        var query = AssetGraph().ApplyBaseFilter(filter, _logger);
        if (filter.MeetingRoomId.HasValue)
            query = query.Where(a => a.MeetingRoomAssets.Any(m => m.MeetingRoomId == filter.MeetingRoomId.Value));

        var dtos = _mapper.Map<List<AssetDTO>>(await query.ToListAsync()).AsQueryable()
            .ApplyStandardQueryDTO(filter);
        return await dtos.ApplyPaginationAsync(filter);
    }

    public override async Task<AssetDTO> GetByIdAsync(int id)
    {
        var asset = await AssetGraph().FirstOrDefaultAsync(a => a.Id == id);
        return asset is null ? default! : _mapper.Map<AssetDTO>(asset);
    }

    /// <summary>
    /// The Sku is the prefix followed by the saved Id padded to six digits, so it needs the Id
    /// from the first save; both saves commit together.
    /// </summary>
    public override async Task<AssetDTO> CreateAsync(AssetCreateDTO dto)
    {
        using var tx = await _context.Database.BeginTransactionAsync();
        var entity = _mapper.Map<Asset>(dto);
        entity.Sku = dto.Prefix;
        _dbSet.Add(entity);
        await _context.SaveChangesAsync();

        entity.Sku = $"{dto.Prefix}{entity.Id.PadWithZeros(6)}";
        await _context.SaveChangesAsync();
        await tx.CommitAsync();

        return await GetByIdAsync(entity.Id);
    }

    /// <summary>
    /// The base update, answered through the graph so the category and meeting rooms show.
    /// </summary>
    public override async Task<AssetDTO> UpdateAsync(int id, AssetUpdateDTO dto) =>
        await base.UpdateAsync(id, dto) is null ? default! : await GetByIdAsync(id);

    /// <summary>
    /// Busy when a booking that is not cancelled, of a meeting room that holds the asset, overlaps
    /// the window; strict bounds, so touching windows are free.
    /// </summary>
    public async Task<bool> IsAvailableAsync(int assetId, DateTimeOffset fromUtc, DateTimeOffset toUtc, int? excludeBookingId = null)
    {
        var roomIds = _context.MeetingRoomAssets
            .Where(m => m.AssetId == assetId)
            .Select(m => m.MeetingRoomId);

        bool busy = await _context.BookMeetingRooms
            .Where(b => roomIds.Contains(b.RoomId) && b.Status != BookMeetingRoomStatus.Cancelled)
            .Where(b => excludeBookingId == null || b.Id != excludeBookingId)
            .AnyAsync(b => b.StartUtc < toUtc && b.EndUtc > fromUtc);

        return !busy;
    }
}
