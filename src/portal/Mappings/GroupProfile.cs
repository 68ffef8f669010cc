/*
 * Adds AutoMapper maps for Group on top of the base profile's generic maps.
 */
using AutoMapper;
using portal.DTOs;
using portal.Models;

namespace portal.Mappings;

public class GroupProfile : BaseModelProfile<Group, GroupDTO, GroupCreateDTO, GroupUpdateDTO>
{
    public GroupProfile()
    {
        // Group → GroupDTO
        CreateMap<Group, GroupDTO>()
            .ForMember(dest => dest.EmployeeGroups,
                opt => opt.MapFrom(src => src.EmployeeGroups))
            .ForMember(dest => dest.CompanyGroupPermissions,
                opt => opt.MapFrom(src => src.CompanyGroupPermissions.Select(cgp => cgp.Permission)));

        // GroupCreateDTO → Group
        CreateMap<GroupCreateDTO, Group>()
            .ForMember(dest => dest.EmployeeGroups, opt => opt.Ignore());

        // GroupUpdateDTO → Group
        CreateMap<GroupUpdateDTO, Group>()
            .ForMember(dest => dest.EmployeeGroups, opt => opt.Ignore());
    }
}
