/*
 * Provides ProjectPreviewCategory data access wholly through BaseService, with its DTO, create and
 * update types; it adds no behavior and passes the context, mapper and logger to the base
 * constructor.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services
{
    public class ProjectPreviewCategoryService : BaseService<ProjectPreviewCategory, ProjectPreviewCategoryDTO, ProjectPreviewCategoryCreateDTO, ProjectPreviewCategoryUpdateDTO>, IProjectPreviewCategoryService
    {
        public ProjectPreviewCategoryService(
            ApplicationDbContext context, 
            IMapper mapper, 
            ILogger<ProjectPreviewCategoryService> logger) : 
            base(context, mapper, logger)
        {
        }
    }
}
