/*
 * Company project CRUD with filtering, plus a query that returns active projects as an unpaged
 * list.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services
{
    public interface ICompanyProjectService : IBaseService<CompanyProject,
        CompanyProjectDTO, CreateCompanyProjectDTO, UpdateCompanyProjectDTO, CompanyProjectFilterDTO
    >
    {
        Task<List<CompanyProjectDTO>> GetActiveProjectsAsync();
    }
}
