/*
 * Meeting room booking contract on top of IBaseService that adds approve, reject and cancel by
 * booking id. Reject and cancel both take a RejectMeetingRoomDTO. The redeclared create, list and
 * update signatures match the inherited ones.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services {
	public interface IBookMeetingRoomService : IBaseService<BookMeetingRoom, BookMeetingRoomDTO, BookMeetingRoomCreateDTO, BookMeetingRoomUpdateDTO, BookMeetingRoomFilterDTO> {
		Task<BookMeetingRoomDTO> CreateAsync(BookMeetingRoomCreateDTO dto);
		Task<PagedResponse<BookMeetingRoomDTO>> GetAllAsync(BookMeetingRoomFilterDTO filter);
		Task<BookMeetingRoomDTO?> UpdateAsync(int id, BookMeetingRoomUpdateDTO dto);
		Task<BookMeetingRoomDTO> ApproveAsync(int bookingId, ApproveMeetingRoomDTO dto);
		Task<BookMeetingRoomDTO> RejectAsync(int bookingId, RejectMeetingRoomDTO dto);
		Task<BookMeetingRoomDTO> CancelAsync(int bookingId, RejectMeetingRoomDTO dto);
	}
}
