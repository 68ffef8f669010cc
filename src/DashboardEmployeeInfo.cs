/*
 * AutoMapper profile that copies an Employee's Id and joined name into an EmployeesInfo.
 */
using AutoMapper;
using portal.Models;


public class DashboardEmployeeInfo : Profile
{
    public DashboardEmployeeInfo()
    {
        CreateMap<Employee, EmployeesInfo>()
            .ForMember(dest => dest.EmployeesId, opt => opt.MapFrom(src => src.Id))
            .ForMember(dest => dest.FullName, opt => opt.MapFrom(src => src.LastName + " " + src.MiddleName + " " + src.FirstName));
    }
}
