/*
 * Sets up AutoMapper maps for vehicles: entity to DTO, create DTO to entity with MainId taken from
 * the license plate, and update DTO to entity.
 */
using AutoMapper;
using portal.DTOs;
using portal.Mappings;
using portal.Models;

public class VehicleProfile : BaseModelProfile<Vehicle, VehicleDTO, VehicleCreateDTO, VehicleUpdateDTO>
{
    public VehicleProfile()
    {
        // Entity -> DTO
        CreateMap<Vehicle, VehicleDTO>();

        // Tạo mới
        CreateMap<VehicleCreateDTO, Vehicle>()
            .ForMember(
                dest => dest.MainId,
                opt => opt.MapFrom(src => src.LicensePlate)
            );

            // Null source members are skipped, so a partial update leaves those entity fields as
            // they were.
            CreateMap<VehicleUpdateDTO, Vehicle>()
            .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
    }
}
