/*
 * Manages vehicle bookings: it creates them, lists them with filters and paging, edits them, and
 * moves them out of Pending to Approved, Rejected or Cancelled. Every write first loads the
 * booking through BaseGraph and then runs the shared rule helpers. The helpers check the time
 * range and look for overlaps on the same vehicle. The current user's EmployeeId from
 * ICurrentUserContext goes through IsHr and the registrant or participant checks. These decide who
 * may edit, approve, reject or cancel a booking, and who sees a private booking unmasked in the
 * list.
 */
using System.Text.Json;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using portal.DTOs;
using portal.Enums;
using portal.Models;
using portal.Extensions;

namespace portal.Services
{
    /// <summary>
    /// Gets _context, _mapper and _logger from the generic base service. It overrides GetById,
    /// Create, GetAll and Update, and adds the Approve, Reject and Cancel transitions.
    /// </summary>
    public class BookVehicleService : BaseService<
        BookVehicle,
        BookVehicleDTO,
        BookVehicleCreateDTO,
        BookVehicleUpdateDTO,
        BookVehicleFilterDTO>
        , IBookVehicleService
    {
        /// <summary>
        /// Read once per call by GetAll, Update, Approve, Reject and Cancel to get the acting
        /// employee's id.
        /// </summary>
        private readonly ICurrentUserContext _userContext;

        public BookVehicleService(
            Db.ApplicationDbContext context,
            IMapper mapper,
            ILogger<BaseService<BookVehicle, BookVehicleDTO, BookVehicleCreateDTO, BookVehicleUpdateDTO, BookVehicleFilterDTO>> logger,
            ICurrentUserContext userContext)
            : base(context, mapper, logger)
        {
            _userContext = userContext;
        }

        // -------------------
        // Rule/Helpers
        // -------------------
        private static bool IsHr(int employeeId) => employeeId is 4 or 98 or 160;

        /// <summary>
        /// Eager-loads the registrant, vehicle, participant links with their Employee, approver and
        /// driver. Mapping to a DTO and CanSeeBooking both read these. There is no AsNoTracking, so
        /// under EF Core's default tracking, Update, Approve, Reject and Cancel change the loaded
        /// entity in place and persist it with SaveChangesAsync.
        /// </summary>
        private IQueryable<BookVehicle> BaseGraph()
        {
            return _context.BookVehicles
                .Include(b => b.RegistrantUser)
                .Include(b => b.Vehicle)
                .Include(b => b.BookVehicleEmployees)
                    .ThenInclude(x => x.Employee)
                .Include(b => b.ApprovedBy)
                .Include(b => b.Driver);
        }

        /// <summary>
        /// Compares against DateTime.UtcNow, so callers must pass UTC times. A start even one
        /// second in the past is rejected, and so is an end equal to the start. Both fail with
        /// status 400.
        /// </summary>
        private static void EnsureNotInPast(DateTime start, DateTime end)
        {
            var now = DateTime.UtcNow;
            if (start < now) throw new BusinessException("Không được đặt lịch trước thời điểm hiện tại.", StatusCodes.Status400BadRequest);
            if (end <= start) throw new BusinessException("Thời gian kết thúc phải sau thời gian bắt đầu.", StatusCodes.Status400BadRequest);
        }

        /// <summary>
        /// Intervals are half-open. With an existing 08:00–10:00 booking, a new 10:00–12:00 passes
        /// because 10:00 &lt; 10:00 is false, while 09:00–11:00 conflicts. Cancelled, Rejected and
        /// Archived bookings never block; bookings in any other status, Pending included, do.
        /// </summary>
        private async Task EnsureNoConflictAsync(int vehicleId, DateTime start, DateTime end, int? ignoreBookingId = null)
        {
            // ApproveAsync calls this without EnsureNotInPast, so the ordering check is repeated
            // here.
            if (end <= start) throw new BusinessException("EndDate phải lớn hơn StartDate.", StatusCodes.Status400BadRequest);

            var query = _context.BookVehicles.AsNoTracking()
                .Where(b => b.VehicleId == vehicleId
                            && b.Status != BookVehicleStatus.Cancelled
                            && b.Status != BookVehicleStatus.Rejected
                            && b.Status != BookVehicleStatus.Archived);

            // During Update and Approve, the booking's own stored range would otherwise always
            // count as a conflict with itself.
            if (ignoreBookingId.HasValue)
                query = query.Where(b => b.Id != ignoreBookingId.Value);

            // overlap
            var conflict = await query.AnyAsync(b => start < b.EndDate && end > b.StartDate);
            if (conflict)
                throw new BusinessException("Trùng lịch: xe đã có lịch trong khoảng thời gian này.", StatusCodes.Status400BadRequest);
        }

        // -------------------
        // Override CRUD
        // -------------------
        public override async Task<BookVehicleDTO> GetByIdAsync(int id)
        {
            // Returns null through default! when the id is not found, instead of throwing, so
            // callers must handle null.
            var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == id);
            return booking is null ? default! : _mapper.Map<BookVehicleDTO>(booking);
        }

        public override async Task<BookVehicleDTO> CreateAsync(BookVehicleCreateDTO dto)
        {
            // Writes the whole create payload as JSON at Information level.
            _logger.LogInformation(
                "Create booking payload: {Payload}",
                JsonSerializer.Serialize(dto));
            // validate
            EnsureNotInPast(dto.StartDate, dto.EndDate);
            // Both checks run before the transaction opens, so a failure throws a
            // BusinessException with nothing written.
            await EnsureNoConflictAsync(dto.VehicleId, dto.StartDate, dto.EndDate);

            // All three saves run in one transaction. Any exception rolls them all back, so no row
            // can be left without MainId or without its participants.
            using var tx = await _context.Database.BeginTransactionAsync();
            try
            {
                var entity = _mapper.Map<BookVehicle>(dto);
                entity.Status = BookVehicleStatus.Pending;

                _context.BookVehicles.Add(entity);
                // This first save produces the database Id that MainId is built from.
                await _context.SaveChangesAsync(); // để có Id
                // Built from a fixed prefix, Type, and Id padded to six digits; for example, Id 42
                // contributes 000042.
                entity.MainId = $"ĐX{entity.Type}{entity.Id:D6}";
                _context.BookVehicles.Update(entity);
                await _context.SaveChangesAsync(); 
                // add nhiều nhân sự theo task
                if (dto.EmployeeIds?.Any() == true)
                {
                    // Distinct removes repeated ids, so [5, 5, 7] creates two link rows.
                    entity.BookVehicleEmployees = dto.EmployeeIds.Distinct().Select(id => new BookVehicleEmployee
                    {
                        BookVehicleId = entity.Id,
                        EmployeeId = id
                    }).ToList();

                    await _context.SaveChangesAsync();
                }

                await tx.CommitAsync();

                // Reloads through BaseGraph after the commit so the returned DTO has its vehicle,
                // employee and user navigations filled.
                var created = await BaseGraph().FirstAsync(b => b.Id == entity.Id);
                return _mapper.Map<BookVehicleDTO>(created);
            }
            catch
            {
                await tx.RollbackAsync();
                throw;
            }
        }

        public override async Task<PagedResponse<BookVehicleDTO>> GetAllAsync(BookVehicleFilterDTO filter)
        {
            var userId = _userContext.EmployeeId;
            var isHr = IsHr(userId);

            IQueryable<BookVehicle> baseQuery = BaseGraph();

            // Filter
            baseQuery = baseQuery.ApplyBookVehicleFilter(filter);

            // Applied only when both bounds are set. It keeps bookings overlapping [From, To)
            // using the same strict comparisons as the conflict check. If only one bound is given,
            // no date condition is added here.
            if (filter.From.HasValue && filter.To.HasValue)
            {
                var from = filter.From.Value;
                var to = filter.To.Value;
                baseQuery = baseQuery.Where(b => b.StartDate < to && b.EndDate > from);
            }
            if (filter.VehicleId.HasValue)
                baseQuery = baseQuery.Where(b => b.VehicleId == filter.VehicleId.Value);

            if (filter.Type.HasValue)
                baseQuery = baseQuery.Where(b => b.Type == filter.Type.Value);

            if (filter.Status.HasValue)
                baseQuery = baseQuery.Where(b => b.Status == filter.Status.Value);

            if (!string.IsNullOrWhiteSpace(filter.DepartureLocation))
                baseQuery = baseQuery.Where(b => b.DepartureLocation.Contains(filter.DepartureLocation));

            if (!string.IsNullOrWhiteSpace(filter.ArrivalLocation))
                baseQuery = baseQuery.Where(b => b.ArrivalLocation.Contains(filter.ArrivalLocation));

            if (filter.RegistrantUserId.HasValue)
                baseQuery = baseQuery.Where(b => b.RegistrantUserId == filter.RegistrantUserId.Value);

            // Counted on the filtered query before paging, so TotalCount covers every match, not
            // just this page.
            var totalCount = await baseQuery.CountAsync();

            // Newest Id first, then Skip and Take from the filter.
            var items = await baseQuery
                .OrderByDescending(b => b.Id)
                .Skip(filter.Skip)
                .Take(filter.Take)
                .ToListAsync();

            // Map + mask rule
            var dtos = items.Select(b =>
            {
                var dto = _mapper.Map<BookVehicleDTO>(b);

                // mask
                if (!CanSeeBooking(b))
                {
                    // Vehicle, times, status and type keep their mapped values; only the
                    // descriptive fields, people lists and registrant name are overwritten.
                    dto.Reason = "Đặt xe (ẩn)";
                    dto.DepartureLocation = "—";
                    dto.ArrivalLocation = "—";
                    dto.Note = null;
                    dto.Guests = new(); // HR muốn ẩn khách
                    dto.EmployeeIds = new();
                    dto.EmployeeNames = new();
                    dto.RegistrantUserName = "Ẩn";
                }

                return dto;
            }).ToList();

            // Take 0 yields page 1 of 1 and avoids dividing by zero. For example, Skip 20, Take 10
            // and 45 matches give CurrentPage 3 and TotalPages 5.
            return new PagedResponse<BookVehicleDTO>
            {
                Data = dtos,
                Meta = new PaginationMeta
                {
                    TotalCount = totalCount,
                    PageSize = filter.Take,
                    CurrentPage = (filter.Take == 0) ? 1 : (filter.Skip / filter.Take + 1),
                    TotalPages = (filter.Take == 0) ? 1 : (int)Math.Ceiling(totalCount / (double)filter.Take)
                }
            };

            // Rule ẩn
            bool CanSeeBooking(BookVehicle b)
            {
                // Non-private bookings are visible to everyone. A private one is visible to HR,
                // its registrant, or any employee linked to it.
                if (!b.IsPrivate) return true;

                if (isHr) return true;
                if (b.RegistrantUserId == userId) return true;
                if (b.BookVehicleEmployees.Any(e => e.EmployeeId == userId)) return true;

                return false;
            }
        }

        public override async Task<BookVehicleDTO> UpdateAsync(int id, BookVehicleUpdateDTO dto)
        {

            var userId = _userContext.EmployeeId;
            var isHr = IsHr(userId);


            // Loaded with BaseGraph so the existing participant links are available for removal
            // below.
            var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == id)
                ?? throw new BusinessException("Không tìm thấy lịch đặt xe.", StatusCodes.Status404NotFound);

            // chỉ cho sửa khi Pending
            if (booking.Status != BookVehicleStatus.Pending)
                throw new BusinessException("Chỉ được sửa khi đang chờ phê duyệt.", StatusCodes.Status400BadRequest);

            // quyền: chỉ người tạo hoặc HR được sửa
            if (!isHr && booking.RegistrantUserId != userId)
                throw new BusinessException("Bạn không có quyền chỉnh sửa lịch này.", StatusCodes.Status400BadRequest);

            // Omitted fields fall back to the stored values, so both checks see the effective new
            // range. Sending only EndDate checks the stored start against the new end. Because
            // EnsureNotInPast runs here, a Pending booking whose start has already passed cannot
            // be edited at all.
            var vehicleId = dto.VehicleId ?? booking.VehicleId;
            var start = dto.StartDate ?? booking.StartDate;
            var end = dto.EndDate ?? booking.EndDate;

            EnsureNotInPast(start, end);
            await EnsureNoConflictAsync(vehicleId, start, end, ignoreBookingId: booking.Id);

            // map + nếu employeeIds được gửi thì replace list
            _mapper.Map(dto, booking);

            // Null keeps the current participants, while an empty list removes them all.
            if (dto.EmployeeIds != null)
            {
                // The old link rows are removed explicitly before the collection is replaced.
                _context.BookVehicleEmployees.RemoveRange(booking.BookVehicleEmployees);
                booking.BookVehicleEmployees = dto.EmployeeIds.Distinct().Select(eid => new BookVehicleEmployee
                {
                    BookVehicleId = booking.Id,
                    EmployeeId = eid
                }).ToList();
            }

            if (dto.Guests != null)
                booking.Guests = dto.Guests;

            await _context.SaveChangesAsync();

            return _mapper.Map<BookVehicleDTO>(booking);
        }

        /// <summary>
        /// Only HR may approve, only from Pending, and a driver or an external driver name is
        /// required.
        /// </summary>
        public async Task<BookVehicleDTO> ApproveAsync(int bookingId, ApproveRideDTO dto)
        {
            var userId = _userContext.EmployeeId;
            if (!IsHr(userId))
                throw new BusinessException("Chỉ HR mới được duyệt.", StatusCodes.Status400BadRequest);

            
            var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                ?? throw new BusinessException("Không tìm thấy lịch.", StatusCodes.Status400BadRequest);

            if (booking.Status != BookVehicleStatus.Pending)
                throw new BusinessException("Chỉ có thể duyệt lịch đang chờ.", StatusCodes.Status400BadRequest);

            // Validate driver XOR external
            var hasDriver = dto.DriverId is > 0;
            var hasExternal = !string.IsNullOrWhiteSpace(dto.ExternalDriverName);

            if (!hasDriver && !hasExternal)
                throw new BusinessException("Phải chọn tài xế hoặc nhập tên tài xế khác.", StatusCodes.Status400BadRequest);

            // (khuyến nghị) chạy lại conflict lần nữa lúc duyệt
            await EnsureNoConflictAsync(booking.VehicleId, booking.StartDate, booking.EndDate, ignoreBookingId: booking.Id);

            booking.Status = BookVehicleStatus.Approved;
            booking.ApprovedById = userId;
            booking.ApprovedAt = DateTime.UtcNow;
            booking.ApproveNote = string.IsNullOrWhiteSpace(dto.Note) ? null : dto.Note.Trim();

            // clear rồi set 1 trong 2
            booking.DriverId = null;
            booking.ExternalDriverName = null;

            if (hasDriver)
                booking.DriverId = dto.DriverId;
            else
                booking.ExternalDriverName = dto.ExternalDriverName!.Trim();

            await _context.SaveChangesAsync();
            return _mapper.Map<BookVehicleDTO>(booking);
        }


        /// <summary>
        /// Only HR may reject, and only from Pending. ApprovedById and ApprovedAt record who
        /// decided, even for a rejection.
        /// </summary>
        public async Task<BookVehicleDTO> RejectAsync(int bookingId, RejectRideDTO dto)
        {
            var userId = _userContext.EmployeeId;
            if (!IsHr(userId)) throw new BusinessException("Chỉ HR mới được từ chối.", StatusCodes.Status400BadRequest);

            var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                ?? throw new BusinessException("Không tìm thấy lịch.", StatusCodes.Status400BadRequest);

            if (booking.Status != BookVehicleStatus.Pending)
                throw new BusinessException("Lịch đã được xử lý trước đó.", StatusCodes.Status400BadRequest);

            booking.Status = BookVehicleStatus.Rejected;
            // A null reason becomes a default text. CancelReason and ApproveNote are cleared so
            // only the rejection data remains.
            booking.RejectReason = dto.Reason ?? "Từ chối";
            booking.CancelReason = null;
            booking.ApprovedById = userId;
            booking.ApprovedAt = DateTime.UtcNow;
            booking.ApproveNote = null;

            await _context.SaveChangesAsync();
            return _mapper.Map<BookVehicleDTO>(booking);
        }

        /// <summary>
        /// Only the registrant may cancel, and HR gets no exception. It works only from Pending and
        /// reuses RejectRideDTO for the reason.
        /// </summary>
        public async Task<BookVehicleDTO> CancelAsync(int bookingId, RejectRideDTO dto)
        {
            var userId = _userContext.EmployeeId;

            var booking = await BaseGraph().FirstOrDefaultAsync(b => b.Id == bookingId)
                ?? throw new BusinessException("Không tìm thấy lịch.", StatusCodes.Status400BadRequest);

            // chỉ người tạo được hủy
            if (booking.RegistrantUserId != userId)
                throw new BusinessException("Chỉ người tạo mới được hủy.", StatusCodes.Status400BadRequest);

            if (booking.Status != BookVehicleStatus.Pending)
                throw new BusinessException("Chỉ được hủy khi đang chờ phê duyệt.", StatusCodes.Status400BadRequest);

            booking.Status = BookVehicleStatus.Cancelled;
            // A null reason becomes a default text. Rejection and approval fields are cleared so
            // the row only describes the cancellation.
            booking.CancelReason = dto.Reason ?? "Hủy";
            booking.RejectReason = null;
            booking.ApprovedById = null;
            booking.ApprovedAt = null;
            booking.ApproveNote = null;

            await _context.SaveChangesAsync();
            return _mapper.Map<BookVehicleDTO>(booking);
        }


    }
}
