/*
 * Binds the AdvanceSettlementLine model and its three DTO types to the generic base service. The
 * class declares nothing beyond a constructor, so the interface it implements is satisfied
 * entirely by inherited members.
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
public class AdvanceSettlementLineService 
    : BaseService<
        AdvanceSettlementLine, 
        AdvanceSettlementLineDTO, 
        AdvanceSettlementLineCreateDTO, 
        AdvanceSettlementLineUpdateDTO>,
        IAdvanceSettlementLineService
{
    /// <summary>
    /// The dependencies are passed through to the base unchanged.
    /// </summary>
    public AdvanceSettlementLineService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceSettlementLineService> logger)
        : base(context, mapper, logger)
    {
    }
}
}
