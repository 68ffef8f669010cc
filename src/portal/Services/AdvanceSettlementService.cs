/*
 * Connects the AdvanceSettlement model and its three DTO types to the generic base service. With
 * only a constructor declared, all its behavior is inherited.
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
public class AdvanceSettlementService 
    : BaseService<
        AdvanceSettlement, 
        AdvanceSettlementDTO, 
        AdvanceSettlementCreateDTO, 
        AdvanceSettlementUpdateDTO>,
        IAdvanceSettlementService
{
    /// <summary>
    /// The context, mapper and logger go to the base constructor unchanged, and the logger is
    /// categorized under this class.
    /// </summary>
    public AdvanceSettlementService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceSettlementService> logger)
        : base(context, mapper, logger)
    {
    }
}
}
