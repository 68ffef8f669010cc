using portal.DTOs;
using portal.Models;

namespace portal.Services {
	public interface IVehicleService : IBaseService<Vehicle, VehicleDTO, VehicleCreateDTO, VehicleUpdateDTO> {
	}
}
