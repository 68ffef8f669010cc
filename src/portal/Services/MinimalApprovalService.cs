/*
 * Stores and resolves approval records that are attached to other records by an entity name and an
 * entity id. Create forces a pending status and a start time when none is given, then saves and
 * loads the approver before mapping to a DTO. Reads include the approver, and the single-record
 * read also fills display names for the eligible approver ids. Approve and reject share one path:
 * load by id, check the caller against the eligible list, stamp status, time and note, then save.
 */
using System.Text.Json;

using AutoMapper;

using Microsoft.EntityFrameworkCore;

using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;

namespace portal.Services;

public class MinimalApprovalService(Db.ApplicationDbContext context, IMapper mapper, ILogger<MinimalApprovalService> logger) : BaseModelWithOnlyIdService<MinimalApproval, MinimalApprovalDTO, MinimalApprovalCreateDTO, MinimalApprovalUpdateDTO, MinimalApprovalFilterDTO>(context, mapper, logger), IMinimalApprovalService
{
    public override async Task<MinimalApprovalDTO> CreateAsync(MinimalApprovalCreateDTO dto)
    {
        _logger.LogInformation("[MinimalApproval] Creating: {dto}", JsonSerializer.Serialize(dto));

        // Automap from DTO to entity
        MinimalApproval entity = _mapper.Map<MinimalApproval>(dto);

        // Only a missing start date is filled with the current UTC time; a date supplied by the
        // caller is kept.
        if (!entity.ApprovalStartDate.HasValue)
        {
            entity.ApprovalStartDate = DateTime.UtcNow;
        }

        // Status is set after mapping, so any status carried in the create DTO is overwritten with
        // Pending.
        entity.ApprovalStatus = ApprovalStatusType.Pending;

        _dbSet.Add(entity);
        await _context.SaveChangesAsync();

        // The approver navigation is loaded explicitly after saving so the returned DTO can map
        // approver details, since adding the entity does not load it.
        await _context.Entry(entity).Reference(e => e.Approver).LoadAsync();

        // Return DTO
        return _mapper.Map<MinimalApprovalDTO>(entity);
    }

    public override async Task<MinimalApprovalDTO?> GetByIdAsync(int id)
    {
        var entity = await _dbSet
            .Include(a => a.Approver)
            .FirstOrDefaultAsync(a => a.Id == id);

        if (entity is null)
        {
            return null;
        }

        var dto = _mapper.Map<MinimalApprovalDTO>(entity);

        // With an empty eligible list the employee query is skipped and the names property keeps
        // whatever the mapper set.
        if (entity.ApproverEligibleListIds.Count > 0)
        {
            var approverEligibleListNames = await _context.Employees.Where(e => entity.ApproverEligibleListIds.Contains(e.Id)).Select(e => e.GetDisplayName()).ToListAsync();
            dto.ApproverEligibleListNames = approverEligibleListNames;
        }

        return dto;

    }

    /// <summary>
    /// Returns an empty sequence when nothing matches; unlike GetByIdAsync, eligible approver names
    /// are not filled here.
    /// </summary>
    public async Task<IEnumerable<MinimalApprovalDTO>> GetByEntityAsync(string entity, int entityId)
    {
        var entities = await _dbSet
            .Include(a => a.Approver)
            .Where(a => a.Entity == entity && a.EntityId == entityId)
            .ToListAsync();

        return _mapper.Map<IEnumerable<MinimalApprovalDTO>>(entities);
    }

    public async Task<MinimalApprovalDTO> ApproveAsync(int minimalApproveId, int id, string note)
    {
        var approval = await _dbSet
            .Include(a => a.Approver)
            .FirstOrDefaultAsync(a => a.Id == minimalApproveId) ?? throw new InvalidOperationException("Không thể duyệt. Có lỗi xảy ra.");

        // An empty eligible list lets any id act; with the list [3, 7], id 5 throws and id 7
        // proceeds.
        if (approval.ApproverEligibleListIds.Count > 0 && !approval.ApproverEligibleListIds.Contains(id))
        {
            throw new UnauthorizedAccessException("Bạn không phải người duyệt mục này.");
        }

        approval.ApprovalStatus = ApprovalStatusType.Approved;
        approval.ApprovalDate = DateTime.UtcNow;
        approval.ApprovalNote = note;

        // The approval was loaded through the context and is tracked, so its changed fields are
        // written without an explicit update call.
        await _context.SaveChangesAsync();

        return _mapper.Map<MinimalApprovalDTO>(approval);
    }

    public async Task<MinimalApprovalDTO> RejectAsync(int minimalApproveId, int id, string note, string reason)
    {
        var approval = await _dbSet
            .Include(a => a.Approver)
            .FirstOrDefaultAsync(a => a.Id == minimalApproveId) ?? throw new InvalidOperationException("Không thể duyệt. Có lỗi xảy ra.");

        // Same eligibility rule as in ApproveAsync.
        if (approval.ApproverEligibleListIds.Count > 0 && !approval.ApproverEligibleListIds.Contains(id))
        {
            throw new UnauthorizedAccessException("Bạn không phải người duyệt mục này.");
        }

        approval.ApprovalStatus = ApprovalStatusType.Rejected;
        approval.ApprovalDate = DateTime.UtcNow;
        approval.ApprovalNote = note;
        // Only rejection records a reason; ApproveAsync leaves ApprovalReason unchanged.
        approval.ApprovalReason = reason;

        await _context.SaveChangesAsync();

        return _mapper.Map<MinimalApprovalDTO>(approval);
    }
}
