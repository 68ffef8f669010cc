using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Enums;
using portal.Db;
using portal.Extensions;
using portal.Models;


namespace portal.Services
{
    /// <summary>
    /// CompanyProject service implementation
    /// </summary>
    public class CompanyProjectService : BaseService<CompanyProject, CompanyProjectDTO, CreateCompanyProjectDTO, UpdateCompanyProjectDTO, CompanyProjectFilterDTO>, ICompanyProjectService
    {
        private readonly ApplicationDbContext _db;
        private readonly IMapper _mapper;
        private readonly ILogger<CompanyProjectService> _logger;
        
        public CompanyProjectService(ApplicationDbContext db, IMapper mapper, ILogger<CompanyProjectService> logger)
            : base(db, mapper, logger)
        {
            _db = db;
            _mapper = mapper;
            _logger = logger;
        }
        
        /// <summary>
        /// Get active projects
        /// </summary>
        public async Task<List<CompanyProjectDTO>> GetActiveProjectsAsync()
        {
            // Only projects with Active status are returned, unpaged, and Client is not included
            // here.
            var projects = await _db.CompanyProjects
                .Where(x => x.Status == ProjectStatusEnum.Active)
                .ToListAsync();
                
            // With no active projects the query yields an empty list, which maps to an empty DTO
            // list.
            return _mapper.Map<List<CompanyProjectDTO>>(projects);
        }
        
        /// <summary>
        /// Override GetAllAsync to handle navigation properties in filtering and pagination
        /// </summary>
        public override async Task<PagedResponse<CompanyProjectDTO>> GetAllAsync(CompanyProjectFilterDTO filter)
        {
            // Build query with Client navigation property
            IQueryable<CompanyProject> q = _db.CompanyProjects.Include(cp => cp.Client);
            
            // Materialize query for AutoMapper queryable operations
            var materializedQuery = await q.ToListAsync();
            // All projects are loaded with their client and mapped to DTOs before search, sort and
            // paging apply, so these run in memory against DTO fields rather than in the database.
            var queryableResult = _mapper.Map<IEnumerable<CompanyProjectDTO>>(materializedQuery).AsQueryable();
            
            // Apply standard filters (search, sort, pagination)
            queryableResult = queryableResult.ApplyStandardQueryDTO(filter);
            
            // Apply pagination with custom limits
            return await queryableResult.ApplyPaginationAsync(filter, 20, 200);
        }
    }
}
