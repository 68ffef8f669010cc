/*
 * Ties the AdvanceRequest model and its three DTO types to the generic base service. With only a
 * constructor declared, all its behavior is inherited.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Handlers;
using portal.Interceptors;
using portal.Models;
using portal.Templates;

namespace portal.Services
{
public class AdvanceRequestService 
    : BaseService<
        AdvanceRequest, 
        AdvanceRequestDTO, 
        AdvanceRequestCreateDTO, 
        AdvanceRequestUpdateDTO>,
        IAdvanceRequestService
{
    /// <summary>
    /// The logger's type argument puts log entries under this class's category name.
    /// </summary>
    public AdvanceRequestService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceRequestService> logger)
        : base(context, mapper, logger)
    {
    }
}
}
