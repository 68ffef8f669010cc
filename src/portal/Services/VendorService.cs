/*
 * Vendor service whose only change from BaseService is the paged list, built from a database
 * projection.
 */
using portal.DTOs;
using portal.Extensions;
using portal.Models;

namespace portal.Services
{
    public class VendorService : BaseService<Vendor, VendorDTO, VendorCreateDTO, VendorUpdateDTO, VendorFilterDTO>, IVendorService
    {
        public VendorService(Db.ApplicationDbContext context, AutoMapper.IMapper mapper, ILogger<VendorService> logger) : base(context, mapper, logger)
        {
        }

        public override async Task<PagedResponse<VendorDTO>> GetAllAsync(VendorFilterDTO filter)
        {
            // Project to DTOs
            var query = _dbSet.Select(v => new VendorDTO
            {
                Id = v.Id,
                Name = v.Name,
                Email = v.Email,
                CreatedAt = v.CreatedAt,
                UpdatedAt = v.UpdatedAt,
            });
            query = query.ApplyStandardQueryDTO(filter);
            return await query.ApplyPaginationAsync(filter);
        }
    }
}
