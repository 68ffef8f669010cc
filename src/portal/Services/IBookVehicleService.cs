/*
 * Vehicle booking contract that mirrors the meeting room one: base CRUD plus approve, reject and
 * cancel by booking id, where cancel reuses RejectRideDTO.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services {
	public interface IBookVehicleService : IBaseService<BookVehicle, BookVehicleDTO, BookVehicleCreateDTO, BookVehicleUpdateDTO, BookVehicleFilterDTO> {
		Task<BookVehicleDTO> CreateAsync(BookVehicleCreateDTO dto);

		Task<PagedResponse<BookVehicleDTO>> GetAllAsync(BookVehicleFilterDTO filter);

		Task<BookVehicleDTO?> UpdateAsync(int id, BookVehicleUpdateDTO dto);

		Task<BookVehicleDTO> ApproveAsync(int bookingId, ApproveRideDTO dto);

		Task<BookVehicleDTO> RejectAsync(int bookingId, RejectRideDTO dto);

		Task<BookVehicleDTO> CancelAsync(int bookingId, RejectRideDTO dto);
	}
}
