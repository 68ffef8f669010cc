using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings
{
    /// <summary>
    /// מפרש עבור מחלקת הרשאה
    /// </summary>
    public class PermissionProfile : BaseModelWithOnlyIdProfile<Permission, PermissionDTO, PermissionCreateDTO, PermissionUpdateDTO>
    {
        /// <summary>
        /// בנאי עבור מחלקת הרשאה
        /// </summary>
        public PermissionProfile()
        {
            // Three direct maps: read model to DTO, and create and update DTOs back to the model.
            // None of them includes a base map.
            CreateMap<Permission, PermissionDTO>();
            CreateMap<PermissionCreateDTO, Permission>();
            CreateMap<PermissionUpdateDTO, Permission>();
        }
    }
}
