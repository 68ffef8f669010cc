/*
 * Records one participant's approval or rejection on a purchase-order workflow step, then updates
 * the step's and the whole workflow's status. Both methods follow the same path: load the node,
 * its workflow and the node's participants, check the caller, stamp the decision and turnaround
 * time, save through the shared context, and only then queue a Hangfire job that carries an event
 * for notifications. An approval can complete the node and then the workflow, depending on the
 * node's approval logic. A single rejection ends both at once.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;

namespace portal.Services
{
    public class PurchaseOrderNodeService : BaseNodeService<PurchaseOrderNode, PurchaseOrderNodeDTO, PurchaseOrderNodeCreateDTO, PurchaseOrderNodeUpdateDTO, PurchaseOrderWorkflow>, IPurchaseOrderNodeService
    {
        public PurchaseOrderNodeService(ApplicationDbContext context, IMapper mapper, ILogger<PurchaseOrderNodeService> logger) : base(context, mapper, logger) { }

        /// <summary>
        /// Returns true on success and signals every refusal by throwing InvalidOperationException,
        /// so callers must catch it to show the message.
        /// </summary>
        public async Task<bool> ApproveAsync(int nodeId, ApproveWithCommentDTO dto)
        {
            int approverId = dto.ApproverId;
            _logger.LogError("[PurchaseOrderNodeService] Approve nodeId = {NodeId}", nodeId);

            var node = await _context.PurchaseOrderNodes.FirstOrDefaultAsync(n => n.Id == nodeId)
                ?? throw new InvalidOperationException("Không tìm thấy bước trong quy trình này. Lỗi hệ thống!");

            var workflow = await _context.PurchaseOrderWorkflows.FirstOrDefaultAsync(wf => wf.Id == node.WorkflowId)
                ?? throw new InvalidOperationException("Không tìm thấy quy trình.");

            // The key comes from the runtime type name: "PurchaseOrderNodeService" split on "Node"
            // gives ["PurchaseOrder", "", ""], so element 0 is "PurchaseOrder". Renaming the class
            // changes which participants match.
            var serviceName = GetType().Name;
            var TemplateKey = serviceName.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];

            _logger.LogError("[PurchaseOrderNodeService] Approve workflow {WorkflowId} với TemplateKey = {TemplateKey}", workflow.Id, TemplateKey);

            // The prefix match keeps participants of other workflow kinds that share this node id
            // out of the result. Employee is included because the event later reads the approver's
            // display name and MainId.
            var participants = _context.Set<WorkflowNodeParticipant>()
                .Where(p => p.WorkflowNodeId == node.Id && p.WorkflowNodeType.StartsWith(TemplateKey))
                .Include(p => p.Employee)
                .ToList();

            _logger.LogError(
    "[PurchaseOrderNodeService] Found {ParticipantCount} participants for node {NodeId} in workflow {WorkflowId}",participants.Count, node.Id, workflow.Id);

            var approver = participants.FirstOrDefault(p => p.EmployeeId == approverId)
                ?? throw new InvalidOperationException("Không tìm thấy người phê duyệt cho bước này.");

            if (approverId != approver.EmployeeId)
                throw new InvalidOperationException("Bạn không được phép phê duyệt bước này.");

            // The checks run in this order: pending status, start date, then the Informed role.
            // The first one that fails decides which message the caller sees.
            if (approver.ApprovalStatus != ApprovalStatusType.Pending)
                throw new InvalidOperationException("Bạn chỉ có thể phê duyệt bước đang chờ.");

            if (approver.ApprovalStartDate > DateTime.UtcNow)
                throw new InvalidOperationException("Bạn không thể phê duyệt bước này trước ngày bắt đầu phê duyệt.");

            if (approver.RaciRole == WorkflowParticipantRoleType.Informed)
                throw new InvalidOperationException("Bạn không có quyền phê duyệt bước này vì bạn chỉ là người được thông báo.");

            // This resets the workflow to Pending, and the status is raised to Approved further
            // down only if every other node is already approved.
            workflow.Status = GeneralWorkflowStatusType.Pending;

            approver.ApprovalStatus = ApprovalStatusType.Approved;
            approver.ApprovalDate = DateTime.UtcNow;
            // The turnaround time is clamped so it never goes negative. For example, a start of
            // 09:00 and an approval at 11:30 give 2h30m, while an approval at or before the start
            // gives zero.
            if (approver.ApprovalDate > approver.ApprovalStartDate)
                approver.TAT = approver.ApprovalDate - approver.ApprovalStartDate;
            else
                approver.TAT = TimeSpan.Zero;

            if (!string.IsNullOrWhiteSpace(dto.Comment))
            {
                node.Comment = dto.Comment;
            }

            // Determine nodeApproved using node.NodeApprovalLogic
            bool nodeApproved = false;
            // The approver's entry in this same list was set to Approved just above, so the
            // Someone rule is always met by this call.
            if (node.NodeApprovalLogic == WorkflowNodeApprovalLogic.Someone)
                nodeApproved = participants.Any(p => p.ApprovalStatus == ApprovalStatusType.Approved);
            // Informed participants are left out. With two Responsible participants and one
            // Informed, the first approval leaves this false and the second makes it true.
            if (node.NodeApprovalLogic == WorkflowNodeApprovalLogic.Everyone)
                nodeApproved = participants.Where(p => p.RaciRole != WorkflowParticipantRoleType.Informed).All(p => p.ApprovalStatus == ApprovalStatusType.Approved);
            if (nodeApproved)
            {
                node.Status = GeneralWorkflowStatusType.Approved;

                // Update approval workflow status to approved if all nodes are approved
                bool allNodesApproved = !_context.Set<PurchaseOrderNode>()
                    .Any(n => n.WorkflowId == node.WorkflowId && n.Id != node.Id && n.Status != GeneralWorkflowStatusType.Approved);
                // The database query excludes the current node because its new status is not saved
                // yet. When the workflow has only this node, the query finds nothing and this is
                // true.
                if (allNodesApproved)
                {
                    workflow.Status = GeneralWorkflowStatusType.Approved;
                    if (dto.Comment != null)
                    {
                        workflow.Comment = dto.Comment;
                    }
                }
            }

            // Lấy tên hiển thị từ WorkflowResolver
            var workflowTypeDisplayName = WorkflowResolver.GetDisplayName(TemplateKey);
            var @event = new ApprovalEvent
            {
                WorkflowId = workflow.MainId.ToString(),
                WorkflowType = workflowTypeDisplayName,  // <<< dùng tên hiển thị
                EmployeeId = workflow.SenderId,
                ApproverName = approver.Employee.GetDisplayName(),
                ApprovedAt = DateTime.UtcNow,
                TriggeredBy = approver.Employee.MainId.ToString()
            };

            // Saving before enqueuing means a failed save throws and no notification job is queued
            // for an unsaved decision.
            await _context.SaveChangesAsync();

            // Hangfire stores the event as the job argument, so it must be fully built before this
            // call.
            BackgroundJob.Enqueue<WorkflowEventHandler>(handler => handler.HandleApproval(@event));
            return true;
        }

        /// <summary>
        /// Mirrors ApproveAsync, but one rejection is final for the node and the workflow whatever
        /// the node's approval logic.
        /// </summary>
        public async Task<bool> RejectAsync(int nodeId, RejectDTO dto)
        {
            var serviceName = GetType().Name;
            var TemplateKey = serviceName.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];

            var node = await _context.PurchaseOrderNodes.FirstOrDefaultAsync(n => n.Id == nodeId)
                ?? throw new InvalidOperationException("Không tìm thấy bước quy trình.");

            var workflow = await _context.PurchaseOrderWorkflows.FirstOrDefaultAsync(wf => wf.Id == node.WorkflowId)
                ?? throw new InvalidOperationException("Không tìm thấy quy trình.");

            var participants = _context.Set<WorkflowNodeParticipant>()
                .Where(p => p.WorkflowNodeId == node.Id && p.WorkflowNodeType.StartsWith(TemplateKey))
                .Include(p => p.Employee).ToList();

            // The lookup uses the same node-id and prefix filter as approval, so only this node's
            // purchase-order participants can reject.
            var approver = participants.FirstOrDefault(p => p.EmployeeId == dto.ApproverId)
                ?? throw new InvalidOperationException("Không tìm thấy người tham gia.");

            _logger.LogError(
                "[PurchaseOrderNodeService] Rejecting node {NodeId} in workflow {WorkflowId} by approver {ApproverId}. Participants: {Participants}",
                node.Id, workflow.Id, dto.ApproverId, JsonSerializer.Serialize(participants.Select(p => new { p.Id, p.EmployeeId, p.ApprovalStatus })));


            if (dto.ApproverId != approver.EmployeeId)
                throw new InvalidOperationException("Bạn không có quyền từ chối bước này.");

            if (approver.ApprovalStatus != ApprovalStatusType.Pending)
                throw new InvalidOperationException("Bạn chỉ có thể từ chối bước đang chờ phê duyệt.");

            if (approver.ApprovalStartDate > DateTime.UtcNow)
                throw new InvalidOperationException("Bạn không thể từ chối bước này trước thời gian bắt đầu phê duyệt.");

            if (approver.RaciRole == WorkflowParticipantRoleType.Informed)
                throw new InvalidOperationException("Bạn không có quyền từ chối bước này vì bạn chỉ là người được thông báo.");

            _logger.LogError("[PurchaseOrderNodeService] Generating reject for workflow {WorkflowId} with template key {TemplateKey}", workflow.Id, TemplateKey);

            approver.ApprovalStatus = ApprovalStatusType.Rejected;
            approver.ApprovalDate = DateTime.UtcNow;
            if (approver.ApprovalDate > approver.ApprovalStartDate)
                approver.TAT = approver.ApprovalDate - approver.ApprovalStartDate;
            else
                approver.TAT = TimeSpan.Zero;

            // The node comment changes only for non-blank reasons, yet the workflow's RejectReason
            // below is always overwritten, even with null.
            if (!string.IsNullOrWhiteSpace(dto.RejectReason))
            {
                node.Comment = dto.RejectReason;
            }

            // Both statuses become Rejected here without checking the other participants or nodes.
            node.Status = GeneralWorkflowStatusType.Rejected;
            workflow.Status = GeneralWorkflowStatusType.Rejected;
            workflow.RejectReason = dto.RejectReason;

            // Lấy tên hiển thị từ WorkflowResolver
            var workflowTypeDisplayName = WorkflowResolver.GetDisplayName(TemplateKey);
            var @event = new RejectEvent
            {
                WorkflowId = workflow.MainId.ToString(),
                WorkflowType = workflowTypeDisplayName,  // <<< dùng tên hiển thị
                EmployeeId = workflow.SenderId,
                ApproverName = approver.Employee.GetDisplayName(),
                RejectedAt = DateTime.UtcNow,
                TriggeredBy = approver.Employee.MainId.ToString(),
                Reason = dto.RejectReason
            };
            // The save comes before the enqueue, as in approval, so the rejection event is only
            // queued once the new statuses are stored.
            await _context.SaveChangesAsync();
            BackgroundJob.Enqueue<WorkflowEventHandler>(handler => handler.HandleRejection(@event));
            return true;
        }
    }
}
