/*
 * Adds AutoMapper maps for EmployeeGroup on top of the generic maps set up by the base profile's
 * constructor.
 */
using AutoMapper;
using portal.Models;
using portal.DTOs;
using portal.Extensions;

namespace portal.Mappings;

public class EmployeeGroupProfile : BaseModelWithOnlyIdProfile<EmployeeGroup, EmployeeGroupDTO, EmployeeGroupCreateDTO, EmployeeGroupUpdateDTO>
{
    public EmployeeGroupProfile()
    {
        // Reading flattens the employee's display name and the group's name into the DTO, so both
        // navigations need to be loaded.
        CreateMap<EmployeeGroup, EmployeeGroupDTO>()
            .ForMember(dest => dest.EmployeeName, opt => opt.MapFrom(src => src.Employee.GetDisplayName()))
            .ForMember(dest => dest.GroupName, opt => opt.MapFrom(src => src.Group.Name));

        // Both incoming maps skip GroupId, so the target keeps whatever group id it already holds.
        CreateMap<EmployeeGroupCreateDTO, EmployeeGroup>()
            .ForMember(dest => dest.GroupId, opt => opt.Ignore());

        CreateMap<EmployeeGroupUpdateDTO, EmployeeGroup>()
            .ForMember(dest => dest.GroupId, opt => opt.Ignore());
    }
}
