/*
 * Records one approver's approve or reject decision on a step of a contract approval workflow and
 * carries it up to the step and the whole workflow. Each method loads the node, its workflow and
 * the node's participants. It then checks that the caller is a pending, already started,
 * non-Informed participant, and updates the participant, node and workflow in memory. A single
 * SaveChangesAsync call writes all of these, and only after it succeeds is a Hangfire job queued
 * to handle the approval or rejection event. Participants are matched by node id plus a type
 * prefix taken from the service's runtime class name.
 */
using AutoMapper;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;
using portal.Utilities;
using System.Text.Json;

namespace portal.Services
{
    /// <summary>
    /// _context and _logger used below come from the base node service; this class adds only the
    /// approve and reject transitions.
    /// </summary>
    public class ContractApprovalNodeService : BaseNodeService<
        ContractApprovalNode,
        ContractApprovalNodeDTO,
        ContractApprovalNodeCreateDTO,
        ContractApprovalNodeUpdateDTO,
        ContractApprovalWorkflow
        >, IContractApprovalNodeService
    {
        public ContractApprovalNodeService(
            ApplicationDbContext context,
            IMapper mapper,
            ILogger<ContractApprovalNodeService> logger
            )
            : base(context, mapper, logger)
        {
        }

        /// <summary>
        /// Returns true on success; every broken rule throws InvalidOperationException instead, and
        /// nothing is persisted unless all checks pass.
        /// </summary>
        public async Task<bool> ApproveAsync(int nodeId, ApproveWithCommentDTO dto)
        {
            var approverId = dto.ApproverId;
            _logger.LogError("[ContractApprovalNodeService] Approve nodeId = {NodeId}", nodeId);

            var node = await _context.ContractApprovalNodes
                .FirstOrDefaultAsync(n => n.Id == nodeId)
                ?? throw new InvalidOperationException("Không tìm thấy bước trong quy trình này. Lỗi hệ thống!");

            var workflow = await _context.ContractApprovalWorkflows
                .FirstOrDefaultAsync(wf => wf.Id == node.WorkflowId)
                ?? throw new InvalidOperationException("Không tìm thấy quy trình.");

            // Determine template key from service name
            var serviceName = GetType().Name;
            // For this class the name ContractApprovalNodeService splits at "Node" first, so
            // element 0 is "ContractApproval"; GetType reads the runtime type, so a subclass would
            // produce a key from its own name.
            var TemplateKey = serviceName.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];

            _logger.LogError("[ContractApprovalNodeService] Approve workflow {WorkflowId} với TemplateKey = {TemplateKey}", workflow.Id, TemplateKey);

            // ToList keeps tracked participant instances, so the status change below is visible to
            // the node-level Any/All checks that read this same list.
            var participants = _context.Set<WorkflowNodeParticipant>()
                .Where(p => p.WorkflowNodeId == node.Id && p.WorkflowNodeType.StartsWith(TemplateKey))
                .Include(p => p.Employee)
                .ToList();

            _logger.LogError("[ContractApprovalNodeService] Found {ParticipantCount} participants for node {NodeId} in workflow {WorkflowId}",
                participants.Count, node.Id, workflow.Id);

            // Finding the approver's own row is the authorization step: an employee with no
            // participant row on this node cannot act.
            var participant = participants.FirstOrDefault(p => p.EmployeeId == approverId)
                ?? throw new InvalidOperationException("Không tìm thấy người phê duyệt cho bước này.");

            if (approverId != participant.EmployeeId)
            {
                throw new InvalidOperationException("Bạn không được phép phê duyệt bước này.");
            }

            if (participant.ApprovalStatus != ApprovalStatusType.Pending)
            {
                throw new InvalidOperationException("Bạn chỉ có thể phê duyệt bước đang chờ.");
            }

            // A participant whose approval window has not opened yet is refused.
            if (participant.ApprovalStartDate > DateTime.UtcNow)
            {
                throw new InvalidOperationException("Bạn không thể phê duyệt bước này trước ngày bắt đầu phê duyệt.");
            }

            if (participant.RaciRole == WorkflowParticipantRoleType.Informed)
            {
                throw new InvalidOperationException("Bạn không có quyền phê duyệt bước này vì bạn chỉ là người được thông báo.");
            }

            // Every approval puts the workflow back to Pending; it becomes Approved further down
            // only when this node completes and no other node is still unapproved.
            workflow.Status = GeneralWorkflowStatusType.Pending;
            participant.ApprovalStatus = ApprovalStatusType.Approved;
            participant.ApprovalDate = DateTime.UtcNow;

            // Example: start 08:00, approval 10:30 gives a TAT of 2:30; an approval at or before
            // the start time records zero rather than a negative span.
            if (participant.ApprovalDate > participant.ApprovalStartDate)
            {
                participant.TAT = participant.ApprovalDate - participant.ApprovalStartDate;
            }
            else
            {
                participant.TAT = TimeSpan.Zero;
            }

            // Save note if provided
            if (!string.IsNullOrWhiteSpace(dto.Comment))
            {
                node.Comment = dto.Comment;
            }

            bool approveNode = false;
            // Under Someone the current participant was just marked Approved in this same list, so
            // one approval is always enough to complete the node.
            if (node.NodeApprovalLogic == WorkflowNodeApprovalLogic.Someone)
            {
                approveNode = participants.Any(p => p.ApprovalStatus == ApprovalStatusType.Approved);
            }
            // Under Everyone, Informed participants are ignored. Example: two Responsible
            // approvers plus one Informed; the node completes only when both Responsible rows are
            // Approved. Any other logic value leaves the node open.
            if (node.NodeApprovalLogic == WorkflowNodeApprovalLogic.Everyone)
            {
                approveNode = participants.Where(p => p.RaciRole != WorkflowParticipantRoleType.Informed).All(p => p.ApprovalStatus == ApprovalStatusType.Approved);
            }

            if (approveNode)
            {
                node.Status = GeneralWorkflowStatusType.Approved;

                // Finalize workflow if all nodes approved
                bool allNodesApproved = !_context.Set<ContractApprovalNode>()
                    .Any(n => n.WorkflowId == node.WorkflowId && n.Id != node.Id && n.Status != GeneralWorkflowStatusType.Approved);
                // The query reads the database, where this node's new status is not yet saved,
                // which is why the current node is excluded by id; a workflow whose only node is
                // this one finalizes immediately.
                if (allNodesApproved)
                {
                    workflow.Status = GeneralWorkflowStatusType.Approved;
                    // The workflow comment is copied whenever it is not null, so whitespace-only
                    // text reaches the workflow even though the node comment check above skips it.
                    if (dto.Comment != null)
                    {
                        workflow.Comment = dto.Comment;
                    }
                }
            }

            // The human-readable workflow type for the event is looked up from the same template
            // key used to filter participants.
            var workflowType = WorkflowResolver.GetDisplayName(TemplateKey);

            // The event is filled from in-memory values; participant.Employee is available because
            // of the Include in the participant query.
            var @event = new ApprovalEvent
            {
                WorkflowId = workflow.MainId.ToString(),
                WorkflowType = workflowType,
                EmployeeId = workflow.SenderId,
                ApproverName = participant.Employee.GetDisplayName(),
                ApprovedAt = DateTime.UtcNow,
                TriggeredBy = participant.Employee.MainId.ToString()
            };
            // Participant, node and workflow changes are written in one call, so a failure here
            // leaves none of them saved and skips the enqueue below.
            await _context.SaveChangesAsync();

            // Hangfire stores the call with its event argument and runs it later, so notification
            // handling never delays or fails the approval itself.
            BackgroundJob.Enqueue<WorkflowEventHandler>(
                handler => handler.HandleApproval(@event)
            );

            return true;
        }

        /// <summary>
        /// A single rejection ends both the node and the whole workflow, whatever the node's
        /// approval logic; the same participant checks as in ApproveAsync guard it.
        /// </summary>
        public async Task<bool> RejectAsync(int nodeId, RejectDTO dto)
        {
            // Determine template key from service name
            var serviceName = this.GetType().Name;
            // Same derivation as in ApproveAsync, giving "ContractApproval" for this class.
            var TemplateKey = serviceName.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];

            var node = await _context.ContractApprovalNodes
                .FirstOrDefaultAsync(n => n.Id == nodeId)
                ?? throw new InvalidOperationException("Không tìm thấy bước quy trình.");

            var workflow = await _context.ContractApprovalWorkflows
                .FirstOrDefaultAsync(wf => wf.Id == node.WorkflowId)
                ?? throw new InvalidOperationException("Không tìm thấy quy trình.");

            var participants = _context.Set<WorkflowNodeParticipant>()
                .Where(p => p.WorkflowNodeId == node.Id && p.WorkflowNodeType.StartsWith(TemplateKey))
                .Include(p => p.Employee)
                .ToList();

            var participant = participants.FirstOrDefault(p => p.EmployeeId == dto.ApproverId)
                ?? throw new InvalidOperationException("Không tìm thấy người tham gia.");

            // The participant snapshot is serialized before any status changes, so the log shows
            // the state the rejection was decided on.
            _logger.LogError("[ContractApprovalNodeService] Rejecting node {NodeId} in workflow {WorkflowId} by approver {ApproverId}. Participants: {Participants}",
                node.Id, workflow.Id, dto.ApproverId, JsonSerializer.Serialize(participants.Select(p => new { p.Id, p.EmployeeId, p.ApprovalStatus })));

            if (dto.ApproverId != participant.EmployeeId)
            {
                throw new InvalidOperationException("Bạn không có quyền từ chối bước này.");
            }

            if (participant.ApprovalStatus != ApprovalStatusType.Pending)
            {
                throw new InvalidOperationException("Bạn chỉ có thể từ chối bước đang chờ phê duyệt.");
            }

            if (participant.ApprovalStartDate > DateTime.UtcNow)
            {
                throw new InvalidOperationException("Bạn không thể từ chối bước này trước thời gian bắt đầu phê duyệt.");
            }

            if (participant.RaciRole == WorkflowParticipantRoleType.Informed)
            {
                throw new InvalidOperationException("Bạn không có quyền từ chối bước này vì bạn chỉ là người được thông báo.");
            }

            _logger.LogError("[ContractApprovalNodeService] Generating reject for workflow {WorkflowId} with template key {TemplateKey}", workflow.Id, TemplateKey);

            participant.ApprovalStatus = ApprovalStatusType.Rejected;
            participant.ApprovalDate = DateTime.UtcNow;

            if (participant.ApprovalDate > participant.ApprovalStartDate)
            {
                participant.TAT = participant.ApprovalDate - participant.ApprovalStartDate;
            }
            else
            {
                participant.TAT = TimeSpan.Zero;
            }

            // Save comment if provided
            if (!string.IsNullOrWhiteSpace(dto.RejectReason))
            {
                node.Comment = dto.RejectReason;
            }

            // There is no Someone/Everyone evaluation here: the node and workflow go straight to
            // Rejected.
            node.Status = GeneralWorkflowStatusType.Rejected;
            workflow.Status = GeneralWorkflowStatusType.Rejected;
            // The reason is copied to the workflow even when null or blank, unlike the node
            // comment above, which keeps its previous value in that case.
            workflow.RejectReason = dto.RejectReason;

            var workflowType = WorkflowResolver.GetDisplayName(TemplateKey);

            var @event = new RejectEvent
            {
                WorkflowId = workflow.MainId.ToString(),
                WorkflowType = workflowType,
                EmployeeId = workflow.SenderId,
                ApproverName = participant.Employee.GetDisplayName(),
                RejectedAt = DateTime.UtcNow,
                TriggeredBy = participant.Employee.MainId.ToString(),
                Reason = dto.RejectReason
            };
            // Saving before enqueueing means a failed save raises before any rejection event is
            // queued.
            await _context.SaveChangesAsync();

            BackgroundJob.Enqueue<WorkflowEventHandler>(
                handler => handler.HandleRejection(@event)
            );
            return true;
        }
    }
}
