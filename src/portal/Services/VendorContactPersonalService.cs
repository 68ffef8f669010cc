/*
 * Service for vendor contact records that adds nothing of its own: every read and write comes from
 * BaseService with these entity, DTO and filter types, logging under its own category.
 */
using AutoMapper;
using portal.DTOs;
using portal.Models;
using portal.Services.Attributes;

namespace portal.Services
{
    public class VendorContactPersonalService : BaseService<VendorContactPersonal, VendorContactPersonalDTO, VendorContactPersonalCreateDTO, VendorContactPersonalUpdateDTO, VendorContactPersonalFilterDTO>, IVendorContactPersonalService
    {
        public VendorContactPersonalService(Db.ApplicationDbContext context, IMapper mapper, ILogger<VendorContactPersonalService> logger) : base(context, mapper, logger)
        {
        }
    }
}
