/*
 * Answers meeting room availability from the booking table, counting every booking not marked
 * Cancelled as occupying its room. All three queries use the same overlap test: a booking clashes
 * with the range when it starts before its end and ends after its start, so back-to-back bookings
 * never clash. Busy windows are merged from sorted bookings, and room search filters by seats
 * before checking each room's bookings.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.DTOs.Common;
using portal.Enums;
using portal.Helpers;
using portal.Helpers.Interfaces;
using portal.Models;

namespace portal.Services;

public interface IMeetingRoomService : IBaseService<MeetingRoom, MeetingRoomDTO, MeetingRoomCreateDTO, MeetingRoomUpdateDTO> {
	/// <summary>
	/// Returns true if the room is free in the given interval (considering non-cancelled bookings).
	/// </summary>
	Task<bool> IsAvailableAsync(int roomId, DateTimeOffset fromUtc, DateTimeOffset toUtc, int? excludeBookingId = null);

	/// <summary>
	/// Returns busy time windows for a room within [from;to], ordered by StartUtc and merged when overlapping or adjacent.
	/// </summary>
	Task<IReadOnlyList<(DateTimeOffset fromUtc, DateTimeOffset toUtc)>> GetBusySlotsAsync(int roomId, DateTimeOffset fromUtc, DateTimeOffset toUtc);

	/// <summary>
	/// Finds available rooms by capacity and non-overlapping bookings.
	/// </summary>
	Task<IReadOnlyList<MeetingRoomDTO>> FindAvailableRoomsAsync(DateTimeOffset fromUtc, DateTimeOffset toUtc, int? minCapacity = null, IEnumerable<string>? requiredEquipment = null);
}

public partial class MeetingRoomService : BaseService<MeetingRoom, MeetingRoomDTO, MeetingRoomCreateDTO, MeetingRoomUpdateDTO>, IMeetingRoomService {
	public async Task<bool> IsAvailableAsync(int roomId, DateTimeOffset fromUtc, DateTimeOffset toUtc, int? excludeBookingId = null) {
		// When excludeBookingId is set, that one booking is ignored; with null, every
		// non-cancelled booking of the room counts.
		bool busy = await _context.BookMeetingRooms
			.Where(b => b.RoomId == roomId && b.Status != BookMeetingRoomStatus.Cancelled)
			.Where(b => excludeBookingId == null || b.Id != excludeBookingId)
			.AnyAsync(b => b.StartUtc < toUtc && b.EndUtc > fromUtc);

		return !busy;
	}

	public async Task<IReadOnlyList<(DateTimeOffset fromUtc, DateTimeOffset toUtc)>> GetBusySlotsAsync(int roomId, DateTimeOffset fromUtc, DateTimeOffset toUtc) {
		// Windows are not clipped to the requested range, so a booking starting before fromUtc
		// keeps its real start.
		var raw = await _context.BookMeetingRooms
			.Where(b => b.RoomId == roomId && b.Status != BookMeetingRoomStatus.Cancelled)
			.Where(b => b.EndUtc > fromUtc && b.StartUtc < toUtc)
			.Select(b => new { b.StartUtc, b.EndUtc })
			.ToListAsync();

		var merged = new List<(DateTimeOffset, DateTimeOffset)>();
		// Sorting by start lets a single pass merge, since each booking only needs comparing with
		// the last merged window.
		foreach (var b in raw.OrderBy(b => b.StartUtc)) {
			if (merged.Count == 0) {
				merged.Add((b.StartUtc, b.EndUtc));
			} else {
				var last = merged[^1];
				// The <= joins touching windows, so 9:00–10:00 and 10:00–11:00 become 9:00–11:00;
				// the end only grows, so a nested booking leaves the window unchanged.
				if (b.StartUtc <= last.Item2) {
					merged[^1] = (last.Item1, b.EndUtc > last.Item2 ? b.EndUtc : last.Item2);
				} else {
					merged.Add((b.StartUtc, b.EndUtc));
				}
			}
		}

		return merged;
	}

	public async Task<IReadOnlyList<MeetingRoomDTO>> FindAvailableRoomsAsync(DateTimeOffset fromUtc, DateTimeOffset toUtc, int? minCapacity = null, IEnumerable<string>? requiredEquipment = null) {
		IQueryable<MeetingRoom> q = _context.MeetingRooms;

		// With no minimum given, every room goes on to the booking check.
		if (minCapacity.HasValue) q = q.Where(r => r.Seats >= minCapacity.Value);

		var rooms = await q.ToListAsync();

		// naive filter: only those without overlapping bookings
		List<MeetingRoom> available = new();
		foreach (var room in rooms) {
			// One query per room, awaited in turn.
			bool hasOverlap = await _context.BookMeetingRooms
				.AnyAsync(b => b.RoomId == room.Id && b.Status != BookMeetingRoomStatus.Cancelled && b.StartUtc < toUtc && b.EndUtc > fromUtc);

			if (!hasOverlap) available.Add(room);
		}

		// Yields an empty list when no room passes.
		return _mapper.Map<IReadOnlyList<MeetingRoomDTO>>(available);
	}
}
