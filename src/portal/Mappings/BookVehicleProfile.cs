using AutoMapper;
using portal.DTOs;
using portal.Extensions;
using portal.Models;

namespace portal.Mappings
{
    public class BookVehicleProfile : Profile
    {
        public BookVehicleProfile()
        {
            CreateMap<BookVehicle, BookVehicleDTO>()
                .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.CreatedAt)))
                .ForMember(dest => dest.UpdatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.UpdatedAt)))
                .ForMember(dest => dest.RegistrantUserName, opt => opt.MapFrom(src => src.RegistrantUser.GetDisplayName()))
                .ForMember(dest => dest.VehicleName, opt => opt.MapFrom(src => src.Vehicle.Name))
                .ForMember(dest => dest.EmployeeIds, opt => opt.MapFrom(src => src.BookVehicleEmployees.Select(e => e.EmployeeId)))
                .ForMember(dest => dest.EmployeeNames, opt => opt.MapFrom(src => src.BookVehicleEmployees.Select(e => e.Employee.GetDisplayName())))
                .ForMember(dest => dest.ApprovedByName, opt => opt.MapFrom(src => src.ApprovedBy == null ? null : src.ApprovedBy.GetDisplayName()))
                .ForMember(dest => dest.DriverName, opt => opt.MapFrom(src => src.Driver == null ? null : src.Driver.GetDisplayName()));

            CreateMap<BookVehicleCreateDTO, BookVehicle>()
                .ForMember(dest => dest.Guests, opt => opt.MapFrom(src => src.Guests ?? new List<string>()))
                .ForMember(dest => dest.BookVehicleEmployees, opt => opt.Ignore());

            // Null fields are skipped, so a partial update keeps the rest; the service replaces the
            // passengers and the guests itself.
            CreateMap<BookVehicleUpdateDTO, BookVehicle>()
                .ForMember(dest => dest.BookVehicleEmployees, opt => opt.Ignore())
                .ForMember(dest => dest.Guests, opt => opt.Ignore())
                .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
        }
    }
}
