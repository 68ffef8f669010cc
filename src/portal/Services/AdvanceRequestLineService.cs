/*
 * Binds the AdvanceRequestLine model and its three DTO types to the generic base service. The
 * class declares only a constructor, so every member its interface requires is met by inherited
 * code.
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
    public class AdvanceRequestLineService 
    : BaseService<
        AdvanceRequestLine, 
        AdvanceRequestLineDTO, 
        AdvanceRequestLineCreateDTO, 
        AdvanceRequestLineUpdateDTO>,
        IAdvanceRequestLineService
{
    /// <summary>
    /// The context, mapper and logger are passed to the base constructor unchanged.
    /// </summary>
    public AdvanceRequestLineService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceRequestLineService> logger)
        : base(context, mapper, logger)
    {
    }
}
}
