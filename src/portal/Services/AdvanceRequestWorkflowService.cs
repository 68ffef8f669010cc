/*
 * Runs the advance-request approval workflow. CreateAsync saves the request and, inside one
 * transaction, calls GenerateNodesAsync, which builds five ordered approval nodes, assigns their
 * participants and queues a creation notification. The read methods rebuild each node's
 * participant list by hand from WorkflowNodeParticipants. FinalizeIfCompleteAsync checks that
 * every required step has an approved participant, then hands the approvers to
 * GenerateAdvanceRequestFinalDocument. That method fills a Word template with bookmarks and
 * signature images, uploads the file and links it to the workflow as a Document. All methods share
 * the base class's _context, so each SaveChangesAsync also writes whatever earlier steps left
 * tracked.
 */
using AutoMapper;
using Hangfire;
using Humanizer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Helpers;
using portal.Models;

namespace portal.Services;

public class AdvanceRequestWorkflowService : BaseWorkflowService<AdvanceRequestWorkflow, AdvanceRequestWorkflowDTO,
    AdvanceRequestWorkflowCreateDTO, AdvanceRequestWorkflowUpdateDTO, AdvanceRequestWorkflowNode, AdvanceRequestFilterDTO>, IAdvanceRequestWorkflowService
{
    /// <summary>
    /// Used for the template download, the signature image downloads and the upload of the filled
    /// document.
    /// </summary>
    private readonly IFileStorageService _storage;
    private readonly DocumentOptions _docOpts;
    
    private readonly string _basePath;

    private readonly ICurrentUserContext _currentUser;
    /// <summary>
    /// Passes context, mapper, logger and user context to the base workflow service, which provides
    /// the _context, _mapper, _logger and _dbSet members used throughout this class.
    /// </summary>
    public AdvanceRequestWorkflowService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<AdvanceRequestWorkflowService> logger,
        IOptions<DocumentOptions> docOpts,
        IFileStorageService storage,
        ICurrentUserContext userContext) : base(context, mapper, logger, userContext)
    {
        _docOpts = docOpts.Value;
        _storage = storage;

        _basePath = AppDomain.CurrentDomain.BaseDirectory;
        _currentUser = userContext;
    }
    
    /// <summary>
    /// Needs workflow.Id to be already generated, because node MainIds and participant rows refer
    /// to it, so CreateAsync saves the workflow first. It returns the mapped nodes rather than the
    /// stored ones. Only the first three nodes carry participants in the result.
    /// </summary>
    public async Task<List<AdvanceRequestWorkflowNodeDTO>> GenerateNodesAsync(AdvanceRequestWorkflowCreateDTO dto, AdvanceRequestWorkflow workflow)
    {
        var maxId = await _context.AdvanceRequestWorkflowNodes
            .AnyAsync() ? await _context.AdvanceRequestWorkflowNodes.MaxAsync(x => x.Id) : 0;

        // The sender must exist. Otherwise an exception is thrown before any node is added, and
        // CreateAsync's rollback discards the saved workflow.
        var employee = await _context.Employees
            .Include(e => e.Supervisor)
            .Include(e => e.DeputySupervisor)
            .FirstOrDefaultAsync(e => e.Id == workflow.SenderId)
            ?? throw new InvalidOperationException("Không tìm thấy nhân viên gửi trong hệ thống.");
        
        // Each approver below is a fixed employee record looked up by Id: 17, 90, 5 and 11, plus 1
        // for cost control. A missing record aborts the whole creation with an
        // InvalidOperationException.
        var divisionDirector = await _context.Employees
            .Include(e => e.PersonalInfo)
            .FirstOrDefaultAsync(e => e.Id == 17)
            ?? throw new InvalidOperationException("Không tìm thấy GĐ. Khối được chỉ định trong hệ thống.");
        
        // Sets only the in-memory entity. The final SaveChangesAsync of this method persists it
        // together with the participants.
        workflow.Description = "Đơn tạm ứng của " + employee.GetDisplayName();
        
        var accountant = await _context.Employees.Include(e => e.PersonalInfo)
            .FirstOrDefaultAsync(e => e.Id == 90) ??
                throw new InvalidOperationException("Không tìm thấy kế toán được chỉ định trong hệ thống.");

        var chiefAccountant = await _context.Employees.Include(e => e.PersonalInfo)
                                  .FirstOrDefaultAsync(e => e.Id == 5) ??
                              throw new InvalidOperationException(
                                  "Không tìm thấy giám đốc tài chính - kế toán được chỉ định trong hệ thống.");
        var executive = await _context.Employees.Include(e=>e.PersonalInfo)
                            .FirstOrDefaultAsync(e => e.Id == 11) ??
                        throw new InvalidOperationException("Không tìm thấy tổng giám đốc được chỉ định trong hệ thống.");
        Employee? costControl = null;
        // The cost-control employee is looked up only when the request asks for it. Otherwise
        // costControl stays null and is never dereferenced, because its only use is guarded by the
        // same flag.
        if (dto.IsCostControlNeeded)
        {
            costControl = await _context.Employees.Include(e=>e.PersonalInfo)
                .FirstOrDefaultAsync(e => e.Id == 1) ??
                          throw new InvalidOperationException( "Không tìm thấy trưởng phòng kiểm soát chi phí được chỉ định trong hệ thống.");
        }

        var firstStatus = dto.IsCostControlNeeded ? GeneralWorkflowStatusType.Pending : GeneralWorkflowStatusType.Approved;

        // Each tuple holds the node name, step type, initial status and participant list, in
        // approval order. Only the CreateForm step starts as Approved; the rest start Pending. The
        // list index becomes the B-suffix of each node's MainId.
        var steps = new List<(string, AdvanceRequestWorkflowStepType, GeneralWorkflowStatusType, List<WorkflowNodeParticipant>)>
        {
            ("Tạo đề nghị tạm ứng", AdvanceRequestWorkflowStepType.CreateForm, GeneralWorkflowStatusType.Approved, []),
            ("GĐ. Khối", AdvanceRequestWorkflowStepType.SupervisorApproval, GeneralWorkflowStatusType.Pending, []),
            ("Kế toán ký nháy", AdvanceRequestWorkflowStepType.AccountantApproval, GeneralWorkflowStatusType.Pending, []),
            ("Kế toán trưởng ký", AdvanceRequestWorkflowStepType.ChiefOfAccountantApproval, GeneralWorkflowStatusType.Pending, []),
            ("Ban Giám đốc ký", AdvanceRequestWorkflowStepType.ExecutiveApproval, GeneralWorkflowStatusType.Pending, [])
        };

        var nodes = new List<AdvanceRequestWorkflowNode>();
        for (var i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            // For workflow 42 the loop produces MainIds ĐNTT-42-B0 to ĐNTT-42-B4. The same text
            // goes into both Name and Description.
            var node = new AdvanceRequestWorkflowNode
            {
                WorkflowId = workflow.Id,
                StepType = step.Item2,
                MainId = $"ĐNTT-{workflow.Id}-B{i}",
                Name = step.Item1,
                Status = step.Item3,
                WorkflowNodeParticipants = step.Item4,
                Description = step.Item1
            };
            nodes.Add(node);
        }

        _context.AdvanceRequestWorkflowNodes.AddRange(nodes);
        // This save is needed here because the participant tuples below read nodes[i].Id. Those
        // Ids exist only after the nodes are inserted.
        await _context.SaveChangesAsync();
        // Tuple fields: approver MainId, target node Id, step type, order, approval date, start
        // date, deadline, and then (hasAction, status, TAT). The creator's row is already approved
        // at creation time with a zero TAT. Only the second node's approver gets a start date and
        // a deadline, set 48 hours from now. Later approvers get no dates yet.
        var participants = new List<(string employeeId, int workflowNodeId, AdvanceRequestWorkflowStepType workflowStepType, int order, DateTime? actionDate, DateTime? startDate,
            DateTime? deadline, (bool? hasAction, ApprovalStatusType approvalStatus, TimeSpan? TAT) options)>()
        {
            // Node 1: Tạo đề nghị tạm ứng
            (employee.MainId, nodes[0].Id, AdvanceRequestWorkflowStepType.CreateForm, 0, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow, (true, ApprovalStatusType.Approved, TimeSpan.Zero)),
            // Node 2: GĐ. Khối giám sát
            (divisionDirector.MainId, nodes[1].Id, AdvanceRequestWorkflowStepType.SupervisorApproval, 0, null, DateTime.UtcNow, DateTime.UtcNow.AddHours(48), (false, ApprovalStatusType.Pending, null)),
            // Node 3: Kế toán ký nháy
            (accountant.MainId, nodes[2].Id, AdvanceRequestWorkflowStepType.AccountantApproval, 0, null, null, null, (false, ApprovalStatusType.Pending, null)),
            // Node 4: Kế toán trưởng ký
            (chiefAccountant.MainId, nodes[3].Id, AdvanceRequestWorkflowStepType.ChiefOfAccountantApproval, 0, null, null, null, (false, ApprovalStatusType.Pending, null)),
            // Node 5: Ban Giám đốc ký
            (executive.MainId, nodes[4].Id, AdvanceRequestWorkflowStepType.ExecutiveApproval, 0, null, null, null, (false, ApprovalStatusType.Pending, null)),
        };

        // The cost-control participant is attached to nodes[2], the accountant node, with step
        // type CostControlApproval. It becomes a sixth row but is not placed in any in-memory node
        // list below.
        if (dto.IsCostControlNeeded)
            participants.Add(
                (costControl!.MainId, nodes[2].Id, AdvanceRequestWorkflowStepType.CostControlApproval, 0, null, null, null,
                    (false, ApprovalStatusType.Pending, null)));
        var nodeParticipants = new List<WorkflowNodeParticipant>();
        // Add and save participants and workflow
        foreach (var participant in participants)
        {
            // EmployeeId is resolved by a synchronous lookup on MainId and falls back to 0 when no
            // employee matches. WorkflowNodeType is "AdvanceRequest." plus the step name, for
            // example "AdvanceRequest.SupervisorApproval". FinalizeIfCompleteAsync and
            // GetNodesByWorkflowIdAsync filter on this exact string form.
            nodeParticipants.Add(new WorkflowNodeParticipant
            {
                EmployeeId = _context.Employees.FirstOrDefault(e => e.MainId == participant.employeeId)?.Id ?? 0,
                WorkflowNodeId = participant.workflowNodeId,
                WorkflowNodeType = $"AdvanceRequest.{participant.workflowStepType}",
                WorkflowId = workflow.Id,
                Order = participant.order,
                ApprovalDate = participant.actionDate,
                ApprovalStartDate = participant.startDate,
                ApprovalDeadline = participant.deadline,
                ApprovalStatus = participant.options.approvalStatus,
                TAT = participant.options.TAT
            });
            // Logs the participant details for each tuple at error level.
            _logger.LogError("NodeID: {NodeId}, StepType: {StepType}, Order: {Order}, EmployeeId: {EmployeeId}", participant.workflowNodeId, participant.workflowStepType, participant.order, participant.employeeId);
        }

        // The participants are only staged here. They are written by the SaveChangesAsync at the
        // end of this method.
        _context.WorkflowNodeParticipants.AddRange(nodeParticipants);
        // Only the first three nodes get participant lists in memory, each with its own participant.
        // The other nodes keep the empty lists from steps, so the returned DTOs show participants
        // only on these three.
        nodes[0].WorkflowNodeParticipants = new List<WorkflowNodeParticipant> { nodeParticipants[0] };
        nodes[1].WorkflowNodeParticipants = new List<WorkflowNodeParticipant> { nodeParticipants[1] };
        nodes[2].WorkflowNodeParticipants = new List<WorkflowNodeParticipant> { nodeParticipants[2] };

        // Records only the first three participants: the creator, the supervisor approver and the
        // accountant. The chief accountant, executive and cost-control participants are left out
        // of ParticipantIds.
        workflow.ParticipantIds = [nodeParticipants[0].EmployeeId, nodeParticipants[1].EmployeeId, nodeParticipants[2].EmployeeId];
        // Only the sender is notified on creation. Distinct keeps the list free of repeats if more
        // ids are added later.
        var employeeIdsToNotify = new List<int> { employee.Id };
        
        employeeIdsToNotify = employeeIdsToNotify.Distinct().ToList();
        _logger.LogError("Employee IDs to notify: {Ids}", string.Join(", ", employeeIdsToNotify));
            
        var events = new List<CreateEvent>();
        employeeIdsToNotify.ForEach(id =>
        {
            // Every event names divisionDirector as the approver and the sender as both the
            // trigger and the employee. WorkflowId carries the workflow's MainId rather than its
            // numeric Id.
            events.Add(new CreateEvent
            {
                WorkflowId = workflow.MainId.ToString(),
                WorkflowType = "AdvanceRequest.workflow.created",
                EmployeeId = id,
                ApproverName = divisionDirector.GetDisplayName(),
                TriggeredBy = employee.GetDisplayName(),
                CreatedAt = DateTime.UtcNow,
                Status = "CREATED",
                EmployeeName = employee.GetDisplayName(),
                AssigneeDetails = ""
            });
        });
        
            foreach (var @event in events)
            {
                _logger.LogError("Publishing event for employee {EmployeeId}: {@Event}", @event.EmployeeId, @event);
                // Hangfire stores each job and runs WorkflowEventHandler.HandleCreation later on a
                // worker. The event is captured in the job, and the job is queued before the rows
                // below are saved or CreateAsync commits.
                BackgroundJob.Enqueue<WorkflowEventHandler>(handler => handler.HandleCreation(@event));
            }

        // Persists the participants, Description and ParticipantIds staged above.
        await _context.SaveChangesAsync();
        return _mapper.Map<List<AdvanceRequestWorkflowNodeDTO>>(nodes);
    }

    
    /// <summary>
    /// Loads the nodes and participants in two queries and stitches them together in memory.
    /// nodeIds.Contains is translated to an SQL IN list. A workflow with no nodes returns an empty
    /// sequence and logs a count of 0.
    /// </summary>
    public async Task<IEnumerable<AdvanceRequestWorkflowNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId)
    {
        var nodes = await _context.AdvanceRequestWorkflowNodes
            .Where(n => n.WorkflowId == workflowId)
            .ToListAsync();
        
        var nodeIds = nodes.Select(n => n.Id).ToList();
        
        // The "AdvanceRequest." prefix keeps out participant rows that other workflow types attach
        // to the same node Ids.
        var participants = await _context.WorkflowNodeParticipants
            .Where(p => p.WorkflowNodeType.StartsWith("AdvanceRequest.") && nodeIds.Contains(p.WorkflowNodeId))
            .ToListAsync();
        
        // Each node gets its own list. A node with no matching rows gets an empty list rather than
        // null, so the mapped DTO's participant collection can be counted safely.
        foreach (var node in nodes)
            node.WorkflowNodeParticipants = participants.Where(p => p.WorkflowNodeId == node.Id).ToList();
        
        var resultNodes = _mapper.Map<IEnumerable<AdvanceRequestWorkflowNodeDTO>>(nodes);
        
        _logger.LogInformation("first node has {ParticipantCount} participants.", resultNodes.FirstOrDefault()?.WorkflowNodeParticipants.Count() ?? 0);
        return resultNodes;
    }
    
    /// <summary>
    /// Each required step must have a participant with an approved status: supervisor, accountant,
    /// chief accountant and executive. If one is missing, the method throws instead of returning
    /// false. When several rows match, the one with the highest Id is taken. It returns whatever
    /// GenerateAdvanceRequestFinalDocument returns.
    /// </summary>
    public async Task<bool> FinalizeIfCompleteAsync(int workflowId)
    {
        // Retrieve the workflow and all nodes
        var workflow = await _context.AdvanceRequestWorkflows
                           .Include(wf => wf.AdvanceRequestWorkflowNodes)
                           .FirstOrDefaultAsync(wf => wf.Id == workflowId)
                       ?? throw new KeyNotFoundException(
                           $"Không tìm thấy đơn tạm ứng với id: {workflowId}. Có thể đã bị xóa khỏi hệ thống.");

        // Only approved rows of exact type "AdvanceRequest.SupervisorApproval" count. This
        // participant's EmployeeId decides which signature is used for the supervisor box.
        var supervisorParticipant = await _context.Set<WorkflowNodeParticipant>()
                                        .Where(p => p.WorkflowId == workflowId &&
                                                    p.WorkflowNodeType == "AdvanceRequest.SupervisorApproval" &&
                                                    p.ApprovalStatus == (ApprovalStatusType)ApprovalStatus.Approved)
                                        .OrderByDescending(p => p.Id) // Assuming higher ID = more recent if duplicate order
                                        .FirstOrDefaultAsync()
                                    ?? throw new InvalidOperationException(
                                        "Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        var supervisor = await _context.Employees
                             .Include(e => e.Signature)
                             .Include(e=>e.CompanyInfo)
                             .FirstOrDefaultAsync(e => e.Id == supervisorParticipant.EmployeeId)
                         ?? throw new InvalidOperationException(
                             $"Không tìm thấy người duyệt với ID {supervisorParticipant.EmployeeId}.");
        
        // The sender is loaded with Signature and CompanyInfo because the document needs the
        // sender's signature image and position.
        var employee = await _context.Employees
                           .Include(e => e.Signature)
                           .Include(e=>e.CompanyInfo)
                           .FirstOrDefaultAsync(employee => employee.Id == workflow.SenderId)
                       ?? throw new InvalidOperationException(
                           $"Không tìm thấy người duyệt với ID {workflow.SenderId}.");

        // Starts as an empty Employee with no Signature. When cost control is not needed or not
        // yet approved, the document gets blank cost-control fields and no cost-control image.
        var costControl = new Employee();
        var costControlParticipant = await _context.Set<WorkflowNodeParticipant>()
                                         .Where(p => p.WorkflowId == workflowId &&
                                                     p.WorkflowNodeType == "AdvanceRequest.CostControlApproval" &&
                                                     p.ApprovalStatus ==
                                                     (ApprovalStatusType)ApprovalStatus.Approved)
                                         .OrderByDescending(p => p.Id)
                                         .FirstOrDefaultAsync();
        // Both conditions are needed. With the flag set but no approved row, the empty Employee is
        // kept and the document is produced without that signature.
        if (workflow.IsCostControlNeeded && costControlParticipant != null)
        {
                costControl = await _context.Employees
                                  .Include(e => e.Signature)
                                  .Include(e=>e.CompanyInfo)
                                  .FirstOrDefaultAsync(e => e.Id == costControlParticipant.EmployeeId)
                              ?? throw new InvalidOperationException(
                                  $"Không tìm thấy người duyệt với ID {costControlParticipant.EmployeeId}.");
        }

        // Required to exist even though the accountant is not drawn on the document. A missing
        // approval here still stops finalization.
        var accountantParticipant = await _context.Set<WorkflowNodeParticipant>()
                                        .Where(p => p.WorkflowId == workflowId &&
                                                    p.WorkflowNodeType == "AdvanceRequest.AccountantApproval" &&
                                                    p.ApprovalStatus == (ApprovalStatusType)ApprovalStatus.Approved)
                                        .OrderByDescending(p => p.Id)
                                        .FirstOrDefaultAsync()
                                    ?? throw new InvalidOperationException(
                                        "Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        var accountant = await _context.Employees
                             .Include(e => e.Signature)
                             .Include(e=>e.CompanyInfo)
                             .FirstOrDefaultAsync(e => e.Id == 90) ??
                         throw new InvalidOperationException(
                             "Không tìm thấy kế toán được chỉ định trong hệ thống.");

        // Unlike the supervisor, the chief accountant and the executive are always the fixed
        // records with Ids 5 and 11. Only their approval dates come from the participant rows.
        var chiefAccountant = await _context.Employees
                                  .Include(e => e.Signature)
                                  .Include(e=>e.CompanyInfo)
                                  .FirstOrDefaultAsync(e => e.Id == 5) ??
                              throw new InvalidOperationException(
                                  "Không tìm thấy giám đốc tài chính - kế toán được chỉ định trong hệ thống.");

        var chiefAccountantParticipant = await _context.Set<WorkflowNodeParticipant>()
                                             .Where(p => p.WorkflowId == workflowId &&
                                                         p.WorkflowNodeType ==
                                                         "AdvanceRequest.ChiefOfAccountantApproval" &&
                                                         p.ApprovalStatus ==
                                                         (ApprovalStatusType)ApprovalStatus.Approved)
                                             .OrderByDescending(p => p.Id)
                                             .FirstOrDefaultAsync()
                                         ?? throw new InvalidOperationException(
                                             "Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");

        var gdParticipant = await _context.Set<WorkflowNodeParticipant>()
                                .Where(p => p.WorkflowId == workflowId &&
                                            p.WorkflowNodeType == "AdvanceRequest.ExecutiveApproval" &&
                                            p.ApprovalStatus == (ApprovalStatusType)ApprovalStatus.Approved)
                                .OrderByDescending(p => p.Id)
                                .FirstOrDefaultAsync()
                            ?? throw new InvalidOperationException(
                                "Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        
        var executive = await _context.Employees
                            .Include(e=>e.Signature)
                            .Include(e=>e.CompanyInfo)
                            .FirstOrDefaultAsync(e => e.Id == 11) ??
                        throw new InvalidOperationException(
                            "Không tìm thấy tổng giám đốc được chỉ định trong hệ thống.");

        // The cost-control date is null-safe because that participant is optional. The supervisor
        // and executive rows are already guaranteed non-null by the throws above.
        return await GenerateAdvanceRequestFinalDocument(employee, supervisor, costControl, chiefAccountant, executive, supervisorParticipant.ApprovalDate, costControlParticipant?.ApprovalDate, chiefAccountantParticipant?.ApprovalDate, gdParticipant.ApprovalDate, workflow);
    }
    
    #region CRUD
    /// <summary>
    /// The first save creates the workflow row and its Id. MainId and Name depend on that Id, and
    /// GenerateNodesAsync's nodes depend on it too. All of these saves run inside one transaction,
    /// so any failure rolls back the workflow and its nodes together.
    /// </summary>
    public override async Task<AdvanceRequestWorkflowDTO> CreateAsync(AdvanceRequestWorkflowCreateDTO dto)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync();
        try
        {
            // Map DTO to entity and save to generate ID
            var entity = _mapper.Map<AdvanceRequestWorkflow>(dto);
            _logger.LogInformation("Creating AdvanceRequestWorkflow with senderId: {SenderId}", entity.SenderId);
            _context.AdvanceRequestWorkflows.Add(entity);
            await _context.SaveChangesAsync();

            // Update MainId after ID generation
            entity.MainId = $"{DateTime.Now:yyyy}/{entity.Id}/PRC";
            entity.Name = $"Đơn tạm ứng số {entity.Id}, năm {DateTime.Now:yyyy}";
            // Generate nodes
            var nodes = await GenerateNodesAsync(dto, entity);

            // Save changes (including nodes) and commit
            await _context.SaveChangesAsync();
            // Commit happens only after GenerateNodesAsync has saved its nodes and participants.
            // Hangfire jobs queued there are not part of this transaction.
            await transaction.CommitAsync();

            // Map entity with nodes to DTO
            var resultDTO = _mapper.Map<AdvanceRequestWorkflowDTO>(entity);
            // The nodes come from GenerateNodesAsync's returned DTOs rather than from the entity
            // navigation. That way the in-memory participant lists set there reach the caller.
            resultDTO.AdvanceRequestWorkflowNodes = _mapper.Map<List<AdvanceRequestWorkflowNodeDTO>>(nodes);
            return resultDTO;
        }
        catch
        {
            // Rolls back, then rethrows the original exception, so callers still see the failure.
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Includes nodes and sender but not participants or documents. Those are loaded only by
    /// GetByIdAsync.
    /// </summary>
    public override async Task<IEnumerable<AdvanceRequestWorkflowDTO>> GetAllAsync()
    {
        var entities = await _dbSet
            .Include(wf => wf.AdvanceRequestWorkflowNodes)
            .Include(wf => wf.Sender)
            .ToListAsync();
        return _mapper.Map<IEnumerable<AdvanceRequestWorkflowDTO>>(entities);
    }

    /// <summary>
    /// Returns the sender's own requests. An unknown employeeId gives an empty list rather than an
    /// exception.
    /// </summary>
    public async Task<List<AdvanceRequestWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId)
    {
        var entities = await _context.AdvanceRequestWorkflows
            .Where(wf => wf.SenderId == employeeId)
            .Include(wf => wf.Sender)
            .Include(wf => wf.AdvanceRequestWorkflowNodes)
            .ToListAsync();
        return _mapper.Map<List<AdvanceRequestWorkflowDTO>>(entities);
    }

    /// <summary>
    /// Participants are matched by node Id alone, with no type prefix check, and each comes with
    /// its Employee. Documents are found through DocumentAssociations whose EntityType is
    /// "AdvanceRequest". GenerateAdvanceRequestFinalDocument writes that same value.
    /// </summary>
    public override async Task<AdvanceRequestWorkflowDTO> GetByIdAsync(int id)
    {
        var workflow = await _dbSet
            .Include(wf => wf.AdvanceRequestWorkflowNodes)
            .Include(wf => wf.Sender)
            .FirstOrDefaultAsync(wf => wf.Id == id);

        if (workflow == null)
            throw new KeyNotFoundException($"Không tìm thấy đơn tạm ứng với id: {id}.");

        // Collect all node IDs
        var nodeIds = workflow.AdvanceRequestWorkflowNodes.Select(n => n.Id).ToList();

        // Loaded separately and assigned by hand, so every node's list is replaced even when it
        // has no participants.
        var participants = await _context.WorkflowNodeParticipants
            .Where(p => nodeIds.Contains(p.WorkflowNodeId))
            .Include(p => p.Employee)
            .ToListAsync();

        // Assign participants to nodes manually
        foreach (var node in workflow.AdvanceRequestWorkflowNodes)
            node.WorkflowNodeParticipants = participants.Where(p => p.WorkflowNodeId == node.Id).ToList();

        // Projects each association to its Document, so the workflow receives Document entities
        // and not association rows.
        workflow.DocumentAssociations = await _context.DocumentAssociations
            .Where(da => da.EntityId == workflow.Id && da.EntityType == "AdvanceRequest")
            .Include(da => da.Document)
            .Select(da => da.Document)
            .ToListAsync();
        var resultDTO = _mapper.Map<AdvanceRequestWorkflowDTO>(workflow);
        // Builds the name as last, middle and first name joined by single spaces. A null or empty
        // middle name leaves a double space.
        resultDTO.SenderName = workflow.Sender.LastName + " " + workflow.Sender.MiddleName + " " + workflow.Sender.FirstName;
        resultDTO.SenderMainId = workflow.Sender.MainId;

        return resultDTO;
    }

    #endregion
    
    ////////////////////////////////ACTION////////////////////////////
    public async Task<bool> GenerateAdvanceRequestFinalDocument(Employee employee, Employee? supervisor,
        Employee? costControl, Employee chiefAccountant, Employee executive,
        DateTime? supervisorApprovalDate,
        DateTime? costControlApprovalDate, DateTime? chiefAccountantApprovalDate, DateTime? executiveApprovalDate,
        AdvanceRequestWorkflow workflow)
    {
        var nodeName = GetType().Name;
        // The key is derived from the class name. "AdvanceRequestWorkflowService" split on "Node",
        // "Service" or "Workflow" gives "AdvanceRequest" as the first part. Renaming the class
        // changes both the template lookup and the association EntityType.
        var TemplateKey = nodeName.Split(["Node", "Service", "Workflow"], StringSplitOptions.None)[0];
        
        _logger.LogError("Generating final document for workflow {WorkflowId} with template key {TemplateKey}",
            workflow.Id, TemplateKey);

        // Find the document needed to be edit
        var templateDocMetadata = await _context.Documents.FirstOrDefaultAsync(d => d.TemplateKey == TemplateKey);
        var today = DateTime.UtcNow;
        if (templateDocMetadata == null) throw new InvalidOperationException("Không tìm thấy biểu mẫu.");

        // The template's Url is treated as a storage key. The downloaded stream is copied into a
        // MemoryStream before it is edited.
        var newDoc = await  _storage.DownloadAsync(templateDocMetadata.Url);


        {
            // Get signature binary for inserting
            var employeeSignaturePath = employee.Signature?.StoragePath;
            // The signatures of the employee, supervisor, chief accountant and executive are
            // mandatory. The first one missing a stored path stops generation before anything is
            // downloaded. Cost control falls back to an empty path instead.
            if (employeeSignaturePath == null)
                throw new InvalidOperationException($"Employee {employee.MainId} không có chữ ký.");

            var supervisorSignaturePath = supervisor.Signature?.StoragePath;
            if (supervisorSignaturePath == null)
                throw new InvalidOperationException($"Nhân viên {supervisor.MainId} không có chữ ký.");

            var costControlSignaturePath = costControl?.Signature?.StoragePath ?? "";

            var chiefAccountantSignaturePath = chiefAccountant.Signature?.StoragePath;
            if (chiefAccountantSignaturePath == null)
                throw new InvalidOperationException($"Nhân viên {chiefAccountant.MainId} không có chữ ký.");

            var executiveSignaturePath = executive.Signature?.StoragePath;
            if (executiveSignaturePath == null)
                throw new InvalidOperationException($"Nhân viên {executive.MainId} không có chữ ký.");


            // Each signature is read into a MemoryStream so it can be handed to the image
            // inserter.
            var employeeSignatureStream = await _storage.DownloadSignatureAsync(employee.Signature.StoragePath);
            var employeeSignature = await employeeSignatureStream.ToMemoryStreamAsync();

            var supervisorSignatureStream = await _storage.DownloadSignatureAsync(supervisor.Signature.StoragePath);
            var supervisorSignature = await supervisorSignatureStream.ToMemoryStreamAsync();
            
            // An empty stream means no cost-control image. The insertion step below skips it by
            // checking for length 0.
            MemoryStream costControlSignature = new();
            if (workflow.IsCostControlNeeded)
            {
                if (costControl?.Signature != null)
                {
                    var costControlSignatureStream = await _storage.DownloadSignatureAsync(costControl.Signature.StoragePath);
                    costControlSignature = await costControlSignatureStream.ToMemoryStreamAsync();
                    
                }
            }
            
            var chiefAccountantSignatureStream = await _storage.DownloadSignatureAsync(chiefAccountant.Signature.StoragePath);
            var chiefAccountantSignature = await chiefAccountantSignatureStream.ToMemoryStreamAsync();

            var executiveSignatureStream = await _storage.DownloadSignatureAsync(executiveSignaturePath);
            var executiveSignature = await executiveSignatureStream.ToMemoryStreamAsync();
            // The PNG header check is only logged and does not stop generation.
            var result = FileHandling.IsPngHeader(employeeSignature);
            _logger.LogInformation("Employee signature is valid: {IsValid}", result);

            // Stored on the Document record as its Location.
            var Location = "De_Nghi_Tam_Ung";

            #region DEFINE LOCAL STORAGE DIRECTORY

            #region DEFINE AND CREATE LOCAL STORAGE

            var year = today.Year;
            // For workflow 42 the name is "Y-42-ĐNTT.docx", where Y is the current UTC year from
            // today. The same "Y-42-ĐNTT" appears in the codeHeader placeholder.
            var newFileName = $"{year}-{workflow.Id}-ĐNTT{".docx"}";
            // Backslashes from Path.Combine are replaced, so the storage key always uses forward
            // slashes whatever the operating system.
            var newPublicUrl = Path.Combine("6_KHOI_TAI_CHINH_KE_TOAN", "02_KE_TOAN", "02_Tam_ung",
                "De_nghi_tam_ung", year.ToString(), newFileName).Replace("\\", "/");
            var relative = newPublicUrl;
            // Combining a single segment leaves the path unchanged, so newUrl ends up equal to
            // newPublicUrl.
            var newUrl = Path.Combine([relative]).Replace("\\", "/");
            #endregion

            #endregion

            // Humanizer uses the vi-VN culture to write amountInWords in that language.
            var culture = new System.Globalization.CultureInfo("vi-VN");

            // Each key is a bookmark name in the template. The flag tells WordBookmarkReplacer
            // whether the value is treated as rich text. Null optional fields become empty
            // strings, and dates use dd/MM/yyyy.
            var placeholders = new Dictionary<string, (string value, bool isRichText)>
            {
                ["empPositionHeader"] = (employee.CompanyInfo?.Position ?? "", false),
                ["createdAtHeader"] = (workflow.CreatedAt.ToString("dd/MM/yyyy"), false),
                ["noHeader"] = (workflow.Id.ToString(), false),
                ["codeHeader"] = ($"{year}-{workflow.Id}-ĐNTT", false),

                ["empFullName"] = (employee.GetDisplayName(), false),
                ["empPosition"] = (employee.CompanyInfo?.Position ?? "", false),
                ["amount"] = (workflow.Amount.ToString(), false),
                ["amountInWords"] = (((long)workflow.Amount).ToWords(culture), false),

                ["purpose"] = (workflow.Purpose, false),
                ["paymentTo"] = (workflow.PaymentToName, false),
                ["bankName"] = (workflow.PaymentToBankName ?? "", false),
                ["bankBranch"] = (workflow.PaymentToBankBranch ?? "", false),
                ["bankAccount"] = (workflow.PaymentToBankAccount ?? "", true), // rich text
                ["project"] = (workflow.Project ?? "", true), // rich text
                ["adReDate"] = (workflow.ReimbursementDate.ToString("dd/MM/yyyy"), false),
                ["attachments"] =(string.IsNullOrEmpty(workflow.Attachments) ? "" : workflow.Attachments, false),
            
                // signature fields
                ["empSignatureFullName"] = (employee.GetDisplayName(), false),
                ["supervisorSignatureFullName"] = (supervisor.GetDisplayName(), false),
                ["costControlSignatureFullName"] = (costControl?.GetDisplayName() ?? "", false),
                ["accSignatureFullName"] = (chiefAccountant.GetDisplayName(), false),
                ["gdSignatureFullName"] = (executive.GetDisplayName(), false),

                ["empSignatureDate"] = (workflow.CreatedAt.ToString("dd/MM/yyyy"), false),
                ["supervisorSignatureDate"] = (supervisorApprovalDate?.ToString("dd/MM/yyyy") ?? "", false),
                ["costControlSignatureDate"] = (costControlApprovalDate?.ToString("dd/MM/yyyy") ?? "", false),
                ["accSignatureDate"] = (chiefAccountantApprovalDate?.ToString("dd/MM/yyyy") ?? "", false),
                ["gdSignatureDate"] = (executiveApprovalDate?.ToString("dd/MM/yyyy") ?? "", false)
            };

            // Text placeholders are replaced in place in tempMs first. Each image insertion then
            // returns a new stream, which is why tempMs is reassigned after every call.
            var tempMs = await newDoc.ToMemoryStreamAsync();
            WordBookmarkReplacer.ReplacePlaceholders(tempMs, placeholders);
            
            tempMs = await WordImageInserter.InsertImageAtBookmarkAsync(tempMs, "empSignatureSign", employeeSignature);
            tempMs = await WordImageInserter.InsertImageAtBookmarkAsync(tempMs, "supervisorSignatureSign", supervisorSignature);
            // The cost-control bookmark is filled only when a signature was actually downloaded.
            if (costControlSignature.Length > 0)
                tempMs = await WordImageInserter.InsertImageAtBookmarkAsync(tempMs, "costControlSignatureSign", costControlSignature);
            tempMs = await WordImageInserter.InsertImageAtBookmarkAsync(tempMs, "accSignatureSign", chiefAccountantSignature);
            tempMs = await WordImageInserter.InsertImageAtBookmarkAsync(tempMs, "gdSignatureSign", executiveSignature);
            
            // Upload returns the stored location. An empty or null result is treated as failure
            // and throws before any database change.
            var newUrlResult = await _storage.UploadAsync(tempMs, newPublicUrl);
            if (string.IsNullOrEmpty(newUrlResult))
            {
                throw new InvalidOperationException("Tải file lên thất bại. Server bị quá tải.");
            }
            
            // Status is set to Approved and Category to Proposal. The template's Tag carries over.
            var filledDocument = new Document
            {
                Name = newFileName,
                PublicUrl = newUrlResult,
                Url = newUrl,
                TemplateKey = null,
                Description = "Đề nghị thanh toán của " + employee.GetDisplayName(),
                FileExtension = ".docx",
                SizeInBytes = newDoc.Length,
                Status = DocumentStatusEnum.Approved,
                Version = "1.0",
                Tag = templateDocMetadata.Tag,
                Category = DocumentCategoryEnum.Proposal,
                Location = Location
            };

            // EntityType equals TemplateKey, "AdvanceRequest", which is the value GetByIdAsync
            // uses to find this workflow's documents.
            var association = new DocumentAssociation
            {
                Document = filledDocument,
                EntityType = TemplateKey,
                EntityId = workflow.Id
            };

            workflow.IsDocumentGenerated = true;
            // Marking the entry Modified flags every workflow column for update, so
            // IsDocumentGenerated is written even if the entity was not tracked.
            _context.Entry(workflow).State = EntityState.Modified;

            _context.Documents.Add(filledDocument);
            _context.DocumentAssociations.Add(association);

            // One save writes the document, its association and the workflow flag together.
            // Failures surface as exceptions, so the method returns only true.
            await _context.SaveChangesAsync();
            return true;
        }
    }

}
