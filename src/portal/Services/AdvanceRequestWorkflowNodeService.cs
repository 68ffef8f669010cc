/*
 * Specializes the generic node base service for AdvanceRequestWorkflowNode and its three DTO
 * types. It also passes AdvanceRequestWorkflow as a fifth type argument. The class declares only a
 * constructor and inherits all behavior.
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
    public class AdvanceRequestWorkflowNodeService 
    : BaseNodeService<
        AdvanceRequestWorkflowNode, 
        AdvanceRequestWorkflowNodeDTO, 
        AdvanceRequestWorkflowNodeCreateDTO, 
        AdvanceRequestWorkflowNodeUpdateDTO, 
        AdvanceRequestWorkflow>,
    IAdvanceRequestWorkflowNodeService
{
    /// <summary>
    /// The dependencies are handed to the node base constructor unchanged.
    /// </summary>
    public AdvanceRequestWorkflowNodeService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceRequestWorkflowNodeService> logger)
        : base(context, mapper, logger)
    {
    }
}
}
