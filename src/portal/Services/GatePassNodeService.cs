/*
 * Ties the generic node service base to gate-pass nodes, their DTOs and the gate-pass workflow
 * type, and exposes it as IGatePassNodeService without adding behaviour of its own.
 */
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;

namespace portal.Services
{
    public class GatePassNodeService : BaseNodeService<
        GatePassNode,
        GatePassNodeDTO,
        GatePassNodeCreateDTO,
        GatePassNodeUpdateDTO,
        GatePassWorkflow>, IGatePassNodeService
    {
        /// <summary>
        /// Hands the context, mapper and logger unchanged to the base class.
        /// </summary>
        public GatePassNodeService(
            ApplicationDbContext context, 
            IMapper mapper,
            Microsoft.Extensions.Logging.ILogger<GatePassNodeService> logger) 
            : base(context, mapper, logger)
        {
        }
    }
}
