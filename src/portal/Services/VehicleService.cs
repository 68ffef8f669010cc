using AutoMapper;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public class VehicleService : BaseService<Vehicle, VehicleDTO, VehicleCreateDTO, VehicleUpdateDTO>, IVehicleService
{
    public VehicleService(ApplicationDbContext context, IMapper mapper, ILogger<VehicleService> logger) : base(context, mapper, logger)
    {
    }
}
