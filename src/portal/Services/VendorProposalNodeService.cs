/*
 * Specializes the generic node service base for vendor proposal nodes, their DTOs and workflow,
 * adding no behavior of its own.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;
using portal.Services.Interfaces;

namespace portal.Services
{
    public class VendorProposalNodeService : BaseNodeService<VendorProposalNode, VendorProposalNodeDTO, CreateVendorProposalNodeDTO, UpdateVendorProposalNodeDTO, VendorProposalWorkflow>, IVendorProposalNodeService
    {
        /// <summary>
        /// Passes all three dependencies unchanged to the base constructor.
        /// </summary>
        public VendorProposalNodeService(
            ApplicationDbContext context,
            IMapper mapper,
            ILogger<VendorProposalNodeService> logger)
            : base(context, mapper, logger)
        {
        }
    }
}
