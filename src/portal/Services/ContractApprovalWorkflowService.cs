/*
 * Manages contract approval workflows: creating them with their approval steps and attached files,
 * reading them with their nodes, participants and documents, and finalizing the signed document.
 * Creation runs in a single transaction in which the workflow is saved to get its Id, approval
 * nodes are built, uploaded files are stored and then linked. Participants and documents are not
 * loaded as navigation includes; each read method fetches them separately and attaches them to the
 * loaded entities before mapping to DTOs. Finalization requires an approved workflow without a
 * generated document, orders the signers and then hands them to the document generator.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using AutoMapper;
using portal.DTOs;
using portal.Models;
using portal.Db;
using portal.Mappings;
using portal.Extensions;
using Microsoft.AspNetCore.Http.HttpResults;
using portal.Enums;
using portal.Helpers;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http.Features;
using Hangfire;
using portal.Constant;
using portal.Models.Views;
using Microsoft.AspNetCore.StaticFiles;
using portal.Services.Configurations;

namespace portal.Services;

public partial class ContractApprovalWorkflowService : BaseWorkflowService<
        ContractApprovalWorkflow,
        ContractApprovalWorkflowDTO,
        ContractApprovalWorkflowCreateDTO,
        ContractApprovalWorkflowUpdateDTO,
        ContractApprovalNode,
        ContractApprovalWorkflowFilterDTO>, IContractApprovalWorkflowService
{

    /// <summary>
    /// The constructor rejects a null accessor; CreateAsync reads the multipart form of the current
    /// request through it.
    /// </summary>
    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor? _http;
    private readonly IFileStorageService _storage;
    private readonly DocumentOptions _docOpts;
    private readonly string _basePath;
    private readonly ICurrentUserContext _currentUser;
    public ContractApprovalWorkflowService(
       ApplicationDbContext context,
       IMapper mapper,
       ILogger<ContractApprovalWorkflowService> logger,
       IOptions<DocumentOptions> docOpts,
       IFileStorageService storage,
       ICurrentUserContext currentUser,
       IHttpContextAccessor http
   ) : base(context, mapper, logger, currentUser)
    {
        _docOpts = docOpts.Value;
        _storage = storage;
        _basePath = AppDomain.CurrentDomain.BaseDirectory;
        _currentUser = currentUser;
        _http = http ?? throw new ArgumentNullException(nameof(http));
    }

    /// <summary>
    /// Returns only workflows that the given employee sent, with their sender and nodes, and
    /// performs no paging or filtering.
    /// </summary>
    public async Task<List<ContractApprovalWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId)
    {
        var workflows = await _context.ContractApprovalWorkflows
            .Where(wf => wf.SenderId == employeeId)
            .Include(wf => wf.Sender)
            .Include(wf => wf.ContractApprovalNodes)
            .ToListAsync();

        return _mapper.Map<List<ContractApprovalWorkflowDTO>>(workflows);
    }


    public override async Task<PagedResponse<ContractApprovalWorkflowDTO>> GetAllAsync(ContractApprovalWorkflowFilterDTO filter)
    {
        _logger.LogInformation("Fetching ContractApprovalWorkflow with filters. Permission: {permissions}", string.Join(", ", _currentUser.Permissions));

        // Every workflow is loaded, with the sender's organization links, and the filter and
        // paging are then applied in memory to the mapped DTOs.
        var workflows = await _dbSet
            .Include(wf => wf.ContractApprovalNodes)
            .Include(wf => wf.Sender)
                .ThenInclude(e => e.OrganizationEntityEmployees)
                    .ThenInclude(oe => oe.OrganizationEntity)
            .ToListAsync();

        var dtoQuery = _mapper.Map<IEnumerable<ContractApprovalWorkflowDTO>>(workflows).AsQueryable();

        dtoQuery = dtoQuery.ApplyStandardQueryDTO(filter);

        var result = await dtoQuery.ApplyPaginationAsync(filter);

        // TotalCount is the number of matches before paging, not the size of the returned page.
        _logger.LogInformation("Final DTO count returned: {Count}", result.Meta.TotalCount);

        return result;
    }

    public override async Task<IEnumerable<ContractApprovalWorkflowDTO>> GetAllAsync()
    {
        var workflows = await _dbSet
            .Include(wf => wf.ContractApprovalNodes)
            .Include(wf => wf.Sender)
            .ToListAsync();

        var workflowIds = workflows.Select(wf => wf.Id).ToList();
        // Associations for all loaded workflows come from one query, and each workflow then picks
        // its own in memory.
        var allAssociations = await _context.DocumentAssociations
            .Include(da => da.Document)
            .Where(da => workflowIds.Contains(da.EntityId) && da.EntityType == "ContractApproval")
            .ToListAsync();

        foreach (var wf in workflows)
        {
            // The property receives the linked Document objects themselves, not the association
            // rows.
            wf.DocumentAssociations = allAssociations
                .Where(da => da.EntityId == wf.Id)
                .Select(da => da.Document)
                .ToList();
        }

        return _mapper.Map<IEnumerable<ContractApprovalWorkflowDTO>>(workflows);
    }

    /// <summary>
    /// Builds one already-approved CreateForm step for the sender and one pending step per distinct
    /// approver, persisting each node before its participant so that the participant can reference
    /// the node's generated Id.
    /// </summary>
    public async Task<List<ContractApprovalNodeDTO>> GenerateNodesAsync(
    ContractApprovalWorkflowCreateDTO dto,
    ContractApprovalWorkflow workflow)
    {
        // Load employee & approvers
        var employee = await _context.Employees
            .FirstOrDefaultAsync(e => e.Id == workflow.SenderId)
                ?? throw new InvalidOperationException("Không tìm thấy nhân viên gửi trong hệ thống.");

        // At least one approver is required; an empty list would leave the workflow without a step
        // to approve.
        if (dto.ApproversId == null || dto.ApproversId.Count == 0)
        { throw new InvalidOperationException("Thiếu danh sách người duyệt (ApproversId)."); }


        // Distinct keeps the first occurrence of each id in its original order, e.g. [5, 7, 5]
        // becomes [5, 7], and that order sets the step order.
        var approverIds = dto.ApproversId.Distinct().ToList();
        var approverDict = await _context.Employees
            .Where(e => approverIds.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e);

        // A mismatch means at least one id has no matching employee, because the ids were already
        // made distinct.
        if (approverDict.Count != approverIds.Count)
        {
            throw new InvalidOperationException("Một hoặc nhiều người duyệt không tồn tại.");
        }
        // The dictionary lookup restores the requested order, which the database query does not
        // keep.
        var orderedApprovers = approverIds.Select(id => approverDict[id]).ToList();

        var nodes = new List<ContractApprovalNode>();


        // Create the main form node 
        var createNode = new ContractApprovalNode
        {
            WorkflowId = workflow.Id,
            StepType = ContractApprovalStepType.CreateForm,
            MainId = $"AS-S0-{DateTime.Now:dd.MM.yyyy}",
            Name = "Tạo tờ trình chung",
            Status = GeneralWorkflowStatusType.Approved,
            Description = "Tạo tờ trình chung"
        };
        // The node is saved at once so that its generated Id can be used as the participant's
        // WorkflowNodeId.
        _context.ContractApprovalNodes.Add(createNode);
        await _context.SaveChangesAsync();


        // Add initial participant (sender = CreateForm)
        var creatorParticipant = new WorkflowNodeParticipant
        {
            EmployeeId = employee.Id,
            Order = 0,
            ApprovalDate = DateTime.UtcNow,
            ApprovalStartDate = DateTime.UtcNow,
            ApprovalDeadline = DateTime.UtcNow,
            ApprovalStatus = ApprovalStatusType.Approved,
            TAT = TimeSpan.Zero,
            WorkflowNodeType = "ContractApproval",
            WorkflowNodeId = createNode.Id,
            WorkflowId = workflow.Id
        };
        // The sender's participant is stored as already approved with zero turnaround, so the
        // first step never waits.
        _context.WorkflowNodeParticipants.Add(creatorParticipant);
        await _context.SaveChangesAsync();

        // assign participants to node
        createNode.WorkflowNodeParticipants = new List<WorkflowNodeParticipant>
    {
        creatorParticipant
    };

        nodes.Add(createNode);

        // Create approval nodes + initial participant for each approver
        var approvalDeadline = DateTime.UtcNow.AddHours(48);

        // Create approval nodes + participant for each approver
        // Assumption: approvers follow submitter; LEADER is the LAST in list
        for (int i = 0; i < orderedApprovers.Count; i++)
        {
            var approver = orderedApprovers[i];
            // Only the last approver in the list gets LeaderApprove; with approvers [5, 7], 5 gets
            // Approve and 7 gets LeaderApprove. All approver steps share the one 48-hour deadline
            // computed before the loop.
            bool isLast = i == orderedApprovers.Count - 1;

            var stepType = isLast
                ? ContractApprovalStepType.LeaderApprove
                : ContractApprovalStepType.Approve;

            var node = new ContractApprovalNode
            {
                WorkflowId = workflow.Id,
                StepType = stepType,
                MainId = $"AS-S{i + 1}-{DateTime.Now:dd.MM.yyyy}",
                Name = isLast
                    ? $"Người duyệt ký (Cuối) - {approver.GetDisplayName()}"
                    : $"Người duyệt ký - {approver.GetDisplayName()}",
                Status = GeneralWorkflowStatusType.Pending,
                Description = "Phê duyệt tờ trình",
            };
            // As with the first step, the node has to be saved before its participant can point at
            // its Id.
            _context.ContractApprovalNodes.Add(node);
            await _context.SaveChangesAsync();

            // Every approver step starts at the same moment and is pending, with no approval date
            // or turnaround until it is acted on.
            var participant = new WorkflowNodeParticipant
            {
                EmployeeId = approver.Id,
                Order = 0,
                ApprovalDate = null,
                ApprovalStartDate = DateTime.UtcNow,
                ApprovalDeadline = approvalDeadline,
                ApprovalStatus = ApprovalStatusType.Pending,
                TAT = null,
                WorkflowNodeType = "ContractApproval",
                WorkflowNodeId = node.Id,
                WorkflowId = workflow.Id
            };
            _context.WorkflowNodeParticipants.Add(participant);
            await _context.SaveChangesAsync();

            // assign participants to node
            node.WorkflowNodeParticipants = new List<WorkflowNodeParticipant>
        {
            participant
        };
            nodes.Add(node);
        }

        // The sender comes first, then the approvers; if the sender is also an approver, Distinct
        // keeps a single entry.
        workflow.ParticipantIds = new List<int> { employee.Id }
                            .Concat(orderedApprovers.Select(a => a.Id))
                            .Distinct()
                            .ToList();

        var ApprovedIds = workflow.ParticipantIds;
        var approverNames = string.Join(", ", orderedApprovers.Select(a => a.GetDisplayName()));
        var events = new List<CreateEvent>();
        // One creation event is built for each participant, and each event carries the full list
        // of approver names.
        foreach (var assigneeId in ApprovedIds)
        {
            events.Add(new CreateEvent
            {
                WorkflowId = workflow.MainId?.ToString() ?? workflow.Id.ToString(),
                WorkflowType = "ContractApproval.workflow.created",
                EmployeeId = assigneeId,
                ApproverName = approverNames,
                TriggeredBy = employee.GetDisplayName(),
                CreatedAt = DateTime.UtcNow,
                Status = "CREATED",
                EmployeeName = employee.GetDisplayName(),
                AssigneeDetails = ""
            });
        }

        foreach (var ev in events)
        {
            // Each event is handed to a Hangfire background job, so the handlers run outside this
            // request.
            BackgroundJob.Enqueue<WorkflowEventHandler>(h => h.HandleCreation(ev));
        }

        // Saves the ParticipantIds change made to the workflow, which is still tracked by the
        // context.
        await _context.SaveChangesAsync();


        return _mapper.Map<List<ContractApprovalNodeDTO>>(nodes);
    }

    public async Task<IEnumerable<ContractApprovalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId)
    {
        // Lấy nodes
        var nodes = await _context.ContractApprovalNodes
            .Where(n => n.WorkflowId == workflowId)
            .ToListAsync();

        // Lấy participants riêng tránh ApplyFilterToIncludes lỗi
        var nodeIds = nodes.Select(n => n.Id).ToList();
        // Every ContractApproval participant is loaded here, and the matching to this workflow's
        // nodes happens below by WorkflowNodeId.
        var allParticipants = await _context.WorkflowNodeParticipants
            .Where(p => p.WorkflowNodeType == "ContractApproval")
            .ToListAsync();

        // Gán lại participants vào nodes
        foreach (var node in nodes)
        {
            node.WorkflowNodeParticipants = allParticipants
                .Where(p => p.WorkflowNodeId == node.Id)
                .ToList();
        }

        var dto = _mapper.Map<IEnumerable<ContractApprovalNodeDTO>>(nodes);

        _logger.LogInformation("first node has {ParticipantCount} participants.", dto.FirstOrDefault()?.WorkflowNodeParticipants.Count() ?? 0);

        return dto;
    }
    /// <summary>
    /// Gathers the signers of a fully approved workflow and generates its final document; it throws
    /// when a document already exists or when the workflow is not approved.
    /// </summary>
    public async Task<bool> FinalizeIfCompleteAsync(int workflowId)
    {
        // Lấy workflow + nodes
        var workflow = await _dbSet
            .Include(wf => wf.ContractApprovalNodes)
            .FirstOrDefaultAsync(wf => wf.Id == workflowId)
                ?? throw new KeyNotFoundException($"Không tìm thấy tờ trình với id: {workflowId}.");

        if (workflow.IsDocumentGenerated)
        {
            throw new InvalidOperationException("Quy trình đã có tài liệu đính kèm, không cần phải lấy bản vật lý lại.");
        }

        // Only a workflow whose every node is approved gets its document.
        if (workflow.Status != GeneralWorkflowStatusType.Approved)
        {
            throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        }

        // CompanyInfo and Signature are loaded because the generator needs the sender's position
        // and signature image.
        var employee = await _context.Employees
            .Include(e => e.CompanyInfo)
            .Include(e => e.Signature)
            .FirstOrDefaultAsync(e => e.Id == workflow.SenderId) ?? throw new InvalidOperationException($"Employee {workflow.SenderId} not found.");

        // Lấy participants thủ công
        var participants = await _context.Set<WorkflowNodeParticipant>()
            .Include(p => p.Employee)
                .ThenInclude(e => e.CompanyInfo)
            .Include(p => p.Employee)
                .ThenInclude(e => e.Signature)
            .Where(p => p.WorkflowId == workflowId
                         && p.WorkflowNodeType == "ContractApproval"
                         && p.ApprovalStatus == ApprovalStatusType.Approved)
            .OrderBy(p => p.Id)
            .ToListAsync();

        // The sender's CreateForm participant is always stored as approved, so this check passes
        // for any generated workflow. The real gate is the status check above.
        if (!participants.Any())
        { throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý."); }

        // A node lookup lets each participant's entry take its step's comment.
        var nodeDict = workflow.ContractApprovalNodes.ToDictionary(n => n.Id, n => n);

        // Build approver list (exclude requester first, add later)
        List<ApproverSignatureInfo> approverSignatures = participants
            .Where(p => p.EmployeeId != workflow.SenderId)
            .Select(p =>
            {
                // If no node matches, node stays null and the comment becomes null.
                nodeDict.TryGetValue(p.WorkflowNodeId, out var node);
                return new ApproverSignatureInfo
                {
                    Employee = p.Employee,
                    ApprovalDate = p.ApprovalDate ?? p.ApprovalStartDate ?? DateTime.UtcNow,
                    Comment = node?.Comment,
                };
            })
            .ToList();
        // The list is empty when the only approved participants are the sender, e.g. when no
        // approver has acted yet.
        if (!approverSignatures.Any())
        { throw new InvalidOperationException("Không tìm thấy người duyệt nào trong hệ thống."); }
        // Ordering by Id follows the save order in GenerateNodesAsync, so the last non-sender
        // entry belongs to the final step; with sender 3 and approvers [5, 7] the signers become
        // [3, 5] and 7 signs at the final bookmark. Every entry for the final approver's employee
        // is left out of the row list.
        var finalApprover = approverSignatures.Last().Employee;


        // === THÊM NGƯỜI TẠO TỜ TRÌNH VÀO DANH SÁCH KÝ ĐẦU TIÊN ===
        var Signers = new List<ApproverSignatureInfo>();

        // Lấy node tạo form (nếu bạn có logic riêng thì có thể lấy node cụ thể)
        var createFormNode = workflow.ContractApprovalNodes
            .FirstOrDefault(n => n.StepType == ContractApprovalStepType.CreateForm);

        // Thêm người tạo trước
        Signers.Add(new ApproverSignatureInfo
        {
            Employee = employee,
            ApprovalDate = workflow.CreatedAt,
            Comment = createFormNode?.Comment,
        });

        // Thêm người duyệt tiếp theo
        Signers.AddRange(approverSignatures.Where(ai => ai.Employee.Id != finalApprover.Id));

        // Only the signer names and the final approver's name are logged.
        _logger.LogError("Signers (including requester) found: {Names}",
            string.Join(", ", Signers.Select(a => a.Employee.GetDisplayName())));
        _logger.LogError("Final approver (GD): {Name}", finalApprover.GetDisplayName());

        // Generate
        var isSuccess = await GenerateContractApprovalFinalDocument(
            employee,
            Signers,
            finalApprover,
            workflow
        );
        return isSuccess;
    }

    /// <summary>
    /// Creates the workflow, its steps and its uploaded attachments in one transaction, then
    /// returns a reloaded DTO; any exception rolls everything back.
    /// </summary>
    public override async Task<ContractApprovalWorkflowDTO> CreateAsync(ContractApprovalWorkflowCreateDTO dto)
    {
        // The transaction covers all the SaveChangesAsync calls below, including those inside
        // GenerateNodesAsync.
        await using var tx = await _context.Database.BeginTransactionAsync();
        try
        {
            var entity = _mapper.Map<ContractApprovalWorkflow>(dto);

            // chí ít phải có duyệt đơn.
            if (dto.ApproversId == null || dto.ApproversId.Count == 0)
            { throw new InvalidOperationException("Cần ít nhất 1 người duyệt."); }
            var approvers = await _context.Employees
               .Where(e => dto.ApproversId.Contains(e.Id))
               .ToListAsync();

            // Duplicate ids in the request also make these counts differ, so a request that
            // repeats an approver is rejected here.
            if (approvers.Count != dto.ApproversId.Count)
            {
                throw new InvalidOperationException("Một hoặc nhiều ApproverId không tồn tại.");
            }

            _context.ContractApprovalWorkflows.Add(entity);
            // The first save produces the Id; MainId and Name depend on it, e.g. Id 42 gives
            // "<yyyy>/42/TTC".
            await _context.SaveChangesAsync();

            entity.MainId = $"{DateTime.Now:yyyy}/{entity.Id}/TTC";
            entity.Name = $"Tờ trình chung số {entity.Id}, năm {DateTime.Now:yyyy}";
            await _context.SaveChangesAsync();

            // MainId is already set at this point, so the creation events use it as their
            // WorkflowId.
            var nodeDtos = await GenerateNodesAsync(dto, entity);

            // ===== Always persist attached FILES (multipart/form-data) =====
            if (_http == null) throw new InvalidOperationException("IHttpContextAccessor is null.");
            // Requests without form content type are treated as having no files.
            var httpCtx = _http.HttpContext ?? throw new InvalidOperationException("HttpContext is null.");
            var form = httpCtx.Request.HasFormContentType
                ? await httpCtx.Request.ReadFormAsync()
                : null;

            var formFiles = form?.Files;
            _logger.LogInformation("[Docs] Multipart files count = {count}", formFiles?.Count ?? 0);
            if (formFiles != null && formFiles.Count > 0)
            {
                // The sender is loaded here only for the upload step.
                var uploader = await _context.Employees.FirstAsync(e => e.Id == entity.SenderId);

                // Prepare upload paths
                var buffers = new List<(byte[] Bytes, string RemotePath, long Size, string FileName, string Location, string? Desc)>();

                foreach (var file in formFiles)
                {
                    // Keep only the last segment of the uploaded name; fall back to a generated name when the upload has none
                    var fileName = Path.GetFileName((file.FileName ?? string.Empty).Replace("\\", "/"));
                    // Backslashes become slashes before the last segment is taken, e.g.
                    // "C:\docs\a.pdf" becomes "a.pdf"; empty, "." or ".." names are replaced by a
                    // generated name.
                    if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                    {
                        fileName = $"file-{Guid.NewGuid():N}";
                    }

                    // NAS; the prefix keeps files of the same name apart.
                    var remotePath = $"2_THU_MUC_CHUNG/Ho_So/{DateTime.UtcNow:yyyy}/{Guid.NewGuid():N}-{fileName}".Replace("\\", "/");

                    await using var temp = new MemoryStream();
                    await file.CopyToAsync(temp);
                    // The bytes are buffered so that the same file can be sent again by the
                    // single-upload fallback.
                    var bytes = temp.ToArray();

                    buffers.Add((
                        Bytes: bytes,
                        RemotePath: remotePath,
                        Size: file.Length,
                        FileName: fileName,
                        Location: $"__groupfolders/1/Ho_So/{DateTime.UtcNow:yyyy}/{fileName}",
                        Desc: $"Tài liệu đính kèm tờ trình #{entity.Id}"
                    ));
                }

                // 2) First try batch upload
                List<string> publicUrls;
                // A batch failure is logged and left to the fallback; it does not abort the
                // creation.
                try
                {
                    var batchPairs = buffers
                        .Select(b => ((Stream)new MemoryStream(b.Bytes, writable: false), b.RemotePath))
                        .ToList();

                    publicUrls = await _storage.MultipleUploadAsync(batchPairs);

                    // Dispose batch streams
                    foreach (var (s, _) in batchPairs)
                    {
                        // The batch streams are disposed only after the batch call returns, and
                        // any error while disposing is ignored.
                        try { s.Dispose(); } catch { }
                    }

                    _logger.LogInformation("[Docs] MultipleUploadAsync returned: {count}", publicUrls?.Count ?? 0);
                }
                catch (Exception exBatch)
                {
                    _logger.LogError(exBatch, "[Docs] MultipleUploadAsync exception → will fallback to single uploads.");
                    publicUrls = new List<string>();
                }

                // 3) Fallback: single-file uploads if batch failed or mismatch count
                if (publicUrls == null || publicUrls.Count != buffers.Count)
                {
                    // On an exception or a URL count that differs from the file count, every file
                    // is uploaded again one by one, which keeps publicUrls aligned with buffers by
                    // index.
                    publicUrls = new List<string>(buffers.Count);
                    foreach (var b in buffers)
                    {
                        await using var ms = new MemoryStream(b.Bytes, writable: false);
                        var single = await _storage.UploadAsync(ms, b.RemotePath);
                        publicUrls.Add(single);
                    }
                }

                // 4) Persist Document + Association (for every file)
                for (int i = 0; i < buffers.Count; i++)
                {
                    // The tuple fields are taken by position; the bytes and the file name are not
                    // needed here.
                    var (_, remotePath, size, _, location, desc) = buffers[i];
                    var publicUrl = publicUrls[i];

                    // ===== Detect content type from the remote path =====
                    string? mime = null;
                    try
                    {
                        // The content type comes from the remote path's extension; an unknown
                        // extension leaves mime null.
                        var provider = new FileExtensionContentTypeProvider();
                        if (provider.TryGetContentType(remotePath, out var foundMime))
                        {
                            mime = foundMime;
                        }
                    }
                    catch
                    {
                        // ignore detection errors, mime stays null
                    }
                    // Name and Url include the unique prefix, while Location uses the plain
                    // uploaded file name.
                    var newDoc = new Document
                    {
                        Name = Path.GetFileName(remotePath),
                        Description = desc,
                        PublicUrl = publicUrl,
                        Url = remotePath,
                        TemplateKey = null,
                        FileExtension = Path.GetExtension(remotePath),
                        SizeInBytes = size,
                        Status = DocumentStatusEnum.Approved,
                        Version = "1.0",
                        Tag = new List<string>(),
                        Category = DocumentCategoryEnum.Proposal,
                        Location = location,
                        MimeType = mime,
                    };

                    _context.Documents.Add(newDoc);
                    // The document is saved first so that its generated Id can be used in the
                    // association.
                    await _context.SaveChangesAsync();

                    _context.DocumentAssociations.Add(new DocumentAssociation
                    {
                        DocumentId = newDoc.Id,
                        EntityType = "ContractApproval",
                        EntityId = entity.Id
                    });
                    await _context.SaveChangesAsync();

                    _logger.LogInformation("[Docs] Saved Document #{docId} for workflow #{wfId}", newDoc.Id, entity.Id);
                }
            }
            else
            {
                _logger.LogInformation("[Docs] No files attached in multipart request.");
            }

            // Reload DTO (ensure rehydrated path from DB)
            var wf = await _context.ContractApprovalWorkflows
                .Include(w => w.Sender)
                .Include(w => w.ContractApprovalNodes)
                .FirstAsync(w => w.Id == entity.Id);
            var nodeIds = wf.ContractApprovalNodes.Select(n => n.Id).ToList();
            // Participants come with their employees so that the DTO can show who is assigned to
            // each step.
            var participants = await _context.WorkflowNodeParticipants
                .Where(p => nodeIds.Contains(p.WorkflowNodeId) && p.WorkflowNodeType == "ContractApproval")
                .Include(p => p.Employee)
                .ToListAsync();

            foreach (var node in wf.ContractApprovalNodes)
            {
                node.WorkflowNodeParticipants = participants
                    .Where(p => p.WorkflowNodeId == node.Id)
                    .ToList();
            }

            var finalDto = _mapper.Map<ContractApprovalWorkflowDTO>(wf);
            // The commit happens only after the DTO is built, so a failure while reloading also
            // rolls back.
            await tx.CommitAsync();
            return finalDto;
        }
        catch
        {
            // The rollback undoes every database write in this method; the exception is then
            // rethrown unchanged.
            await tx.RollbackAsync();
            throw;
        }
    }

    public override async Task<ContractApprovalWorkflowDTO> GetByIdAsync(int id)
    {
        var workflow = await _dbSet
            .Include(wf => wf.ContractApprovalNodes)
                .Include(wf => wf.Sender)
            .FirstOrDefaultAsync(wf => wf.Id == id)
                ?? throw new KeyNotFoundException($"Không tìm thấy tờ trình với id: {id}.");

        // Load participants riêng tránh ApplyFilterToIncludes lỗi
        var nodeIds = workflow.ContractApprovalNodes.Select(n => n.Id).ToList();
        var allParticipants = await _context.WorkflowNodeParticipants
            .Where(p => nodeIds.Contains(p.WorkflowNodeId) && p.WorkflowNodeType == "ContractApproval")
            .Include(p => p.Employee)
            .ToListAsync();

        // Gán lại participants vào nodes
        foreach (var node in workflow.ContractApprovalNodes)
        {
            node.WorkflowNodeParticipants = allParticipants
                .Where(p => p.WorkflowNodeId == node.Id)
                .ToList();
        }

        // As in GetAllAsync, the property receives the linked documents themselves, found by the
        // "ContractApproval" entity type.
        workflow.DocumentAssociations = await _context.DocumentAssociations
            .Include(da => da.Document)
            .Where(da => da.EntityId == workflow.Id && da.EntityType == "ContractApproval")
            .Select(da => da.Document)
            .ToListAsync();

        var resultDto = _mapper.Map<ContractApprovalWorkflowDTO>(workflow);
        // Names are joined last, middle, first with single spaces; a null middle name counts as
        // empty, which leaves two spaces between the other names.
        resultDto.SenderName = workflow.Sender.LastName + " " + workflow.Sender.MiddleName + " " + workflow.Sender.FirstName;
        resultDto.SenderMainId = workflow.Sender.MainId;
        return resultDto;
    }

}
