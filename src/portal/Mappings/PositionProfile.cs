/*
 * Defines AutoMapper maps for Position directly, without a shared base profile.
 */
using AutoMapper;
using portal.DTOs;
using portal.Models;

namespace portal.Mappings;

public class PositionProfile : Profile
{
    public PositionProfile()
    {
        // Position -> PositionDTO
        CreateMap<Position, PositionDTO>()
            .ForMember(dest => dest.Permissions, opt => opt.MapFrom(src => src.PositionPermissions.Select(pp => pp.Permission).ToList()))
            .ForMember(dest => dest.Employees, opt => opt.MapFrom(src => src.EmployeePositions.Select(ep => ep.Employee).ToList()));

        // Create
        CreateMap<PositionCreateDTO, Position>();

        // Update
        CreateMap<PositionUpdateDTO, Position>()
            .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));
    }
}
