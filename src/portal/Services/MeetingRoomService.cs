/*
 * Handles create, read, update and delete for meeting rooms through EF Core and AutoMapper. It
 * overrides the base service's operations so that room names are trimmed and kept unique. Reads
 * use no-tracking queries. Update and delete load tracked entities so that SaveChangesAsync writes
 * their changes.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public partial class MeetingRoomService : BaseService<
    MeetingRoom,
    MeetingRoomDTO,
    MeetingRoomCreateDTO,
    MeetingRoomUpdateDTO
>, IMeetingRoomService
{
    public MeetingRoomService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<MeetingRoomService> logger)
        : base(context, mapper, logger)
    {
    }

    // ===================== GET =====================

    public override async Task<IEnumerable<MeetingRoomDTO>> GetAllAsync()
    {
        // Loads every room with no filter or paging.
        var rooms = await _context.MeetingRooms
            .AsNoTracking()
            .ToListAsync();

        return _mapper.Map<IEnumerable<MeetingRoomDTO>>(rooms);
    }

    public override async Task<MeetingRoomDTO?> GetByIdAsync(int id)
    {
        var room = await _context.MeetingRooms
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.Id == id);

        // A missing id gives null rather than an exception.
        return room == null ? null : _mapper.Map<MeetingRoomDTO>(room);
    }

    // ===================== CREATE =====================

    public override async Task<MeetingRoomDTO> CreateAsync(MeetingRoomCreateDTO dto)
    {
        // Name must be non-null, because Trim is called on it directly. The trimmed value is used
        // both for the duplicate check and for the stored name.
        var name = dto.Name.Trim();

        var exists = await _context.MeetingRooms
            .AsNoTracking()
            .AnyAsync(r => r.Name == name);

        if (exists)
        {
            // A duplicate name is reported as a business error with HTTP 400, and nothing is
            // saved.
            throw new BusinessException(
                "Không được phép có 2 phòng họp trùng tên.",
                StatusCodes.Status400BadRequest
            );
        }

        var entity = _mapper.Map<MeetingRoom>(dto);
        // Set after mapping so the stored name is the trimmed one, whatever the mapper copied.
        entity.Name = name;

        _context.MeetingRooms.Add(entity);
        await _context.SaveChangesAsync();

        // Mapped after SaveChangesAsync, so the returned DTO includes the key assigned on insert.
        return _mapper.Map<MeetingRoomDTO>(entity);
    }

    // ===================== UPDATE =====================

    public override async Task<MeetingRoomDTO?> UpdateAsync(
        int id,
        MeetingRoomUpdateDTO dto)
    {
        var entity = await _context.MeetingRooms
            .FirstOrDefaultAsync(r => r.Id == id);

        // A missing room gives null.
        if (entity == null)
            return null;

        // Nếu đổi tên → check trùng
        if (!string.IsNullOrWhiteSpace(dto.Name))
        {
            // The name check runs only when a non-blank name is sent; null or whitespace skips the
            // check.
            var newName = dto.Name.Trim();

            // Excludes this room's own id, so renaming a room to its current name is not a
            // conflict.
            var exists = await _context.MeetingRooms
                .AsNoTracking()
                .AnyAsync(r => r.Name == newName && r.Id != id);

            if (exists)
            {
                throw new BusinessException(
                    "Không được phép có 2 phòng họp trùng tên.",
                    StatusCodes.Status400BadRequest
                );
            }

            entity.Name = newName;
        }

        // Copies the remaining DTO fields onto the tracked entity.
        _mapper.Map(dto, entity);

        await _context.SaveChangesAsync();

        return _mapper.Map<MeetingRoomDTO>(entity);
    }

    // ===================== DELETE =====================

    public override async Task<bool> DeleteAsync(int id)
    {
        var room = await _context.MeetingRooms
            .FirstOrDefaultAsync(r => r.Id == id);

        // Returns false for a missing room and true once it is removed and saved.
        if (room == null)
            return false;

        _context.MeetingRooms.Remove(room);
        await _context.SaveChangesAsync();

        return true;
    }
}
