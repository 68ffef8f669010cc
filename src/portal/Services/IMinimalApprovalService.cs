/*
 * Declares the approval contract: the shared id-keyed CRUD service with a filter DTO, plus lookup
 * by entity name and id, and approve and reject operations.
 */
using Microsoft.EntityFrameworkCore;
using Portal_SysaLor.API.Services;
using Microsoft.AspNetCore.Identity;
using portal.DTOs;
using portal.Datas;
using portal.Models;
using AutoMapper;
using Microsoft.Extensions.Options;
using DotNetCore.CAP;
using Microsoft.AspNetCore.Http;
using portal.Services.Logging;

namespace portal.Services
{
    public interface IMinimalApprovalService : IBaseModelWithOnlyIdService<MinimalApproval, MinimalApprovalDTO, MinimalApprovalCreateDTO, MinimalApprovalUpdateDTO, MinimalApprovalFilterDTO>
    {
        Task<IEnumerable<MinimalApprovalDTO>> GetByEntityAsync(string entity, int entityId);
        Task<MinimalApprovalDTO> ApproveAsync(int minimalApproveId, int id, string note);
        /// <summary>
        /// Reject takes the same two ids and note as approve, plus a separate reason string.
        /// </summary>
        Task<MinimalApprovalDTO> RejectAsync(int minimalApproveId, int id, string note, string reason);
    }
}
