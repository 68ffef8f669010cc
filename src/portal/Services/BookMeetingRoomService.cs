/*
 * Manages meeting-room bookings through create, update, paged listing, and the HR approve/reject
 * and registrant cancel transitions. Every action that changes a booking requires it to still be
 * Pending, and time changes must pass both a not-in-the-past check and a room overlap check.
 * BaseGraph supplies each read with the room, the registrant, the approver and the participants
 * with their employees, so mapping and masking have what they need. The current employee id from
 * the injected user context drives all permission checks.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;

namespace portal.Services;

public class BookMeetingRoomService
    : BaseService<BookMeetingRoom, BookMeetingRoomDTO, BookMeetingRoomCreateDTO, BookMeetingRoomUpdateDTO, BookMeetingRoomFilterDTO>,
        IBookMeetingRoomService
{
    /// <summary>
    /// Source of the acting employee id used for HR detection, ownership checks and result masking.
    /// </summary>
    private readonly ICurrentUserContext _userContext;

    public BookMeetingRoomService(ApplicationDbContext context, IMapper mapper, ILogger<BookMeetingRoomService> logger, ICurrentUserContext userContext)
        : base(context, mapper, logger)
    {
        _userContext = userContext;
    }

    /// <summary>
    /// Only these three exact ids count as HR; any other id, including zero, gets ordinary-user
    /// rights.
    /// </summary>
    private static bool IsHr(int employeeId) => employeeId is 4 or 98 or 160;

    /// <summary>
    /// Eager-loads every navigation the DTO mapping reads, and the participants that GetAllAsync's
    /// masking inspects in memory after the query runs.
    /// </summary>
    private IQueryable<BookMeetingRoom> BaseGraph() =>
        context.BookMeetingRooms
            .Include(x => x.Room)
            .Include(x => x.RegistrantUser)
            .Include(x => x.ApprovedBy)
            .Include(x => x.Participants)
                .ThenInclude(p => p.Employee);

    /// <summary>
    /// Compares against the current UTC instant, so a start even a moment in the past fails; the
    /// end must also be strictly after the start, which rejects zero-length bookings.
    /// </summary>
    private static void EnsureNotInPast(DateTime start, DateTime end)
    {
        var nowUtc = DateTime.UtcNow;
        if (start < nowUtc)
            throw new BusinessException("Không được đặt lịch trước thời điểm hiện tại.", StatusCodes.Status400BadRequest);
        if (end <= start)
            throw new BusinessException("Thời gian kết thúc phải sau thời gian bắt đầu.", StatusCodes.Status400BadRequest);
    }

    /// <summary>
    /// Only bookings that are not Cancelled, Rejected or Archived block a slot, so Pending bookings
    /// reserve time just as Approved ones do.
    /// </summary>
    private async Task EnsureNoConflictAsync(int roomId, DateTime start, DateTime end, int? ignoreBookingId = null)
    {
        if (end <= start) throw new BusinessException("Thời gian kết thúc phải sau thời gian bắt đầu.", StatusCodes.Status400BadRequest);
        var bookingsQuery = context.BookMeetingRooms.AsNoTracking()
            .Where(b =>
                b.RoomId == roomId &&
                b.Status != BookMeetingRoomStatus.Cancelled &&
                b.Status != BookMeetingRoomStatus.Rejected &&
                b.Status != BookMeetingRoomStatus.Archived);

        // Passing the booking's own id keeps an update or approval from conflicting with itself.
        if (ignoreBookingId.HasValue)
            bookingsQuery = bookingsQuery.Where(b => b.Id != ignoreBookingId.Value);

        // overlap: start < b.EndDate && end > b.StartDate
        var hasConflict = await bookingsQuery.AnyAsync(b => start < b.EndDate && end > b.StartDate);

        if (hasConflict)
            throw new BusinessException("Thời gian đặt phòng bị trùng với một lịch đã có.", StatusCodes.Status400BadRequest);
    }

    private async Task<BookMeetingRoom> LoadEntityOrThrowAsync(int id)
    {
        var entity = await BaseGraph().FirstOrDefaultAsync(x => x.Id == id);
        return entity ?? throw new BusinessException("Không tìm thấy lịch đặt phòng họp.", StatusCodes.Status404NotFound);
    }

    /// <summary>
    /// Validation runs before the transaction opens, so invalid input never starts one.
    /// </summary>
    public override async Task<BookMeetingRoomDTO> CreateAsync(BookMeetingRoomCreateDTO dto)
    {
        logger.LogInformation("Creating booking for RoomId={RoomId}, Start={Start}, End={End}", dto.RoomId, dto.StartDate, dto.EndDate);

        EnsureNotInPast(dto.StartDate, dto.EndDate);
        await EnsureNoConflictAsync(dto.RoomId, dto.StartDate, dto.EndDate);

        // The three saves share one transaction, so a failure in the MainId or participant step
        // rolls back the inserted row.
        using var tx = await context.Database.BeginTransactionAsync();
        try
        {
            var entity = mapper.Map<BookMeetingRoom>(dto);
            // Any status from the DTO mapping is overridden; new bookings always start as Pending.
            entity.Status = BookMeetingRoomStatus.Pending;
            context.BookMeetingRooms.Add(entity);
            // The first save is needed because the database generates Id, and MainId is built from
            // it.
            await context.SaveChangesAsync();

            // For example, Id 42 becomes "ĐPH000042"; ids longer than six digits are left
            // unpadded.
            entity.MainId = "ĐPH" + entity.Id.ToString().PadLeft(6, '0');
            context.BookMeetingRooms.Update(entity);
            await context.SaveChangesAsync();

            // Duplicate employee ids are collapsed, so each employee is a participant once.
            if (dto.EmployeeIds?.Any() == true)
            {
                entity.Participants = dto.EmployeeIds
                    .Distinct()
                    .Select(id => new BookMeetingRoomParticipant
                    {
                        BookMeetingRoomId = entity.Id,
                        EmployeeId = id
                    })
                    .ToList();

                await context.SaveChangesAsync();
            }

            await tx.CommitAsync();
            // Reloaded after commit so the returned DTO includes room, registrant and participant
            // employee data.
            var full = await BaseGraph().FirstAsync(b => b.Id == entity.Id);
            return mapper.Map<BookMeetingRoomDTO>(full);
        }
        catch
        {
            await tx.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Only HR or the registrant may edit, and only while the booking is Pending.
    /// </summary>
    public override async Task<BookMeetingRoomDTO> UpdateAsync(int id, BookMeetingRoomUpdateDTO dto)
    {
        var userId = _userContext.EmployeeId;
        var isHr = IsHr(userId);

        var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == id)
                      ?? throw new BusinessException("Không tìm thấy lịch đặt phòng họp.", StatusCodes.Status404NotFound);

        if (booking.Status != BookMeetingRoomStatus.Pending)
            throw new BusinessException("Chỉ được sửa khi đang chờ phê duyệt.", StatusCodes.Status400BadRequest);

        if (!isHr && booking.RegistrantUserId != userId)
            throw new BusinessException("Bạn không có quyền chỉnh sửa lịch này.", StatusCodes.Status400BadRequest);

        // Fields left null in the DTO fall back to the stored values, so moving only the end time
        // is still checked against the stored room and start.
        var roomId = dto.RoomId ?? booking.RoomId;
        var start = dto.StartDate ?? booking.StartDate;
        var end = dto.EndDate ?? booking.EndDate;

        EnsureNotInPast(start, end);
        // The booking's own id is excluded so its current slot doesn't count as a conflict.
        await EnsureNoConflictAsync(roomId, start, end, booking.Id);

        // map fields
        mapper.Map(dto, booking);

        // replace participants
        if (dto.EmployeeIds != null)
        {
            // When EmployeeIds is given, the participant list is replaced entirely; an empty list
            // removes every participant, while null leaves them as they are.
            booking.Participants.Clear();
            foreach (var empId in dto.EmployeeIds.Distinct())
            {
                booking.Participants.Add(new BookMeetingRoomParticipant
                {
                    EmployeeId = empId
                });
            }
        }

        // Guests follow the same rule: null keeps the existing list, and any other value replaces
        // it.
        if (dto.Guests != null)
            booking.Guests = dto.Guests.ToList();

        await context.SaveChangesAsync();
        return mapper.Map<BookMeetingRoomDTO>(booking);
    }

    public override async Task<PagedResponse<BookMeetingRoomDTO>> GetAllAsync(BookMeetingRoomFilterDTO filter)
    {
        var userId = _userContext.EmployeeId;
        var isHr = IsHr(userId);
        
        IQueryable<BookMeetingRoom> query = BaseGraph();
        query = query.ApplyGenericFiltering(filter);
        
        // The range filter applies only when both From and To are set, and it uses the same
        // overlap rule as conflict detection, so bookings that only partly fall in the window are
        // included.
        if (filter.From.HasValue && filter.To.HasValue)
        {
            var from = filter.From.Value;
            var to = filter.To.Value;
            query = query.Where(b => b.EndDate > from && b.StartDate < to);
        }

        if (filter.RoomId.HasValue)
            query = query.Where(b => b.RoomId == filter.RoomId.Value);

        if (filter.RegistrantUserId.HasValue)
            query = query.Where(b => b.RegistrantUserId == filter.RegistrantUserId.Value);

        // Both sides are compared as integers.
        if (filter.Status.HasValue)
            query = query.Where(b => (int)b.Status == (int)filter.Status.Value);

        // Counted before paging, so TotalCount reflects every filtered row, not just the page.
        var totalCount = await query.CountAsync();

        var skip = filter.Skip;
        var take = filter.Take;

        var bookings = await query.OrderByDescending(b => b.Id).Skip(skip).Take(take).ToListAsync();

        // Apply masking
        var data = bookings.Select(b => {
            var dto = mapper.Map<BookMeetingRoomDTO>(b);
            // Masking happens after paging, so hidden bookings still appear in results and in the
            // count, only with redacted details; HR, the registrant and listed participants see
            // full data.
            var canSee = isHr || b.RegistrantUserId == userId || b.Participants.Any(p => p.EmployeeId == userId);
            if (!canSee)
            {
                dto.Title = "Đặt phòng (ẩn)";
                dto.Note = null;
                dto.CancelReason = null;
                dto.Reason = "—";
                dto.Guests = new();
                dto.EmployeeIds = new();
                dto.EmployeeNames = new();
                dto.RegistrantUserName = "Ẩn";
            }
            return dto;
        }).ToList();

        return new PagedResponse<BookMeetingRoomDTO>
        {
            Data = data,
            Meta = new PaginationMeta
            {
                TotalCount = totalCount,
                PageSize = take,
                CurrentPage = take == 0 ? 1 : (skip / take) + 1,
                TotalPages = take == 0 ? 1 : (int)Math.Ceiling((double)totalCount / take)
            }
        };
    }

    public async Task<BookMeetingRoomDTO> ApproveAsync(int bookingId, ApproveMeetingRoomDTO dto)
    {
        var userId = _userContext.EmployeeId;
        // An HR check comes first, so non-HR callers are refused before the booking is even
        // loaded.
        if (!IsHr(userId)) throw new BusinessException("Chỉ HR mới được duyệt.", StatusCodes.Status400BadRequest);

        var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                      ?? throw new BusinessException("Không tìm thấy lịch đặt phòng họp.", StatusCodes.Status404NotFound);

        if (booking.Status != BookMeetingRoomStatus.Pending)
            throw new BusinessException("Chỉ có thể duyệt lịch đang chờ.", StatusCodes.Status400BadRequest);

        // re-check conflicts
        await EnsureNoConflictAsync(booking.RoomId, booking.StartDate, booking.EndDate, booking.Id);

        booking.Status = BookMeetingRoomStatus.Approved;
        booking.ApprovedById = userId;
        booking.ApprovedAt = DateTime.UtcNow;
        // A blank or whitespace note is stored as null; otherwise it is trimmed.
        booking.ApproveNote = string.IsNullOrWhiteSpace(dto.Note) ? null : dto.Note.Trim();

        await context.SaveChangesAsync();

        var full = await BaseGraph().FirstAsync(x => x.Id == bookingId);
        return mapper.Map<BookMeetingRoomDTO>(full);
    }

    public async Task<BookMeetingRoomDTO> RejectAsync(int bookingId, RejectMeetingRoomDTO dto)
    {
        var userId = _userContext.EmployeeId;
        if (!IsHr(userId)) throw new BusinessException("Chỉ HR mới được từ chối.", StatusCodes.Status400BadRequest);

        var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                      ?? throw new BusinessException("Không tìm thấy lịch đặt phòng họp.", StatusCodes.Status404NotFound);

        if (booking.Status != BookMeetingRoomStatus.Pending)
            throw new BusinessException("Chỉ có thể từ chối lịch đang chờ.", StatusCodes.Status400BadRequest);

        // The approver fields record who rejected the booking and when, and any earlier cancel
        // reason or approval note is cleared.
        booking.Status = BookMeetingRoomStatus.Rejected;
        // A null reason falls back to a default text.
        booking.RejectReason = dto.Reason ?? "Từ chối";
        booking.CancelReason = null;
        booking.ApprovedById = userId;
        booking.ApprovedAt = DateTime.UtcNow;
        booking.ApproveNote = null;

        await context.SaveChangesAsync();
        return mapper.Map<BookMeetingRoomDTO>(booking);
    }

    public async Task<BookMeetingRoomDTO> CancelAsync(int bookingId, RejectMeetingRoomDTO dto)
    {
        var userId = _userContext.EmployeeId;

        var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                      ?? throw new BusinessException("Không tìm thấy lịch đặt phòng họp.", StatusCodes.Status404NotFound);

        // Only the registrant can cancel, and HR gets no exception here.
        if (booking.RegistrantUserId != userId)
            throw new BusinessException("Chỉ người đặt phòng mới được hủy.", StatusCodes.Status400BadRequest);

        if (booking.Status != BookMeetingRoomStatus.Pending)
            throw new BusinessException("Chỉ có thể hủy lịch đang chờ phê duyệt.", StatusCodes.Status400BadRequest);

        // Cancelling clears the reject reason and all approval fields, so only cancellation data
        // remains.
        booking.Status = BookMeetingRoomStatus.Cancelled;
        booking.CancelReason = dto.Reason ?? "Hủy";
        booking.RejectReason = null;

        booking.ApprovedById = null;
        booking.ApprovedAt = null;
        booking.ApproveNote = null;

        await context.SaveChangesAsync();
        return mapper.Map<BookMeetingRoomDTO>(booking);
    }
}
