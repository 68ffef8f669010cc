/*
 * Runs price-approval workflows: it creates a workflow with an ordered chain of approval nodes and
 * their participants, stores uploaded files as linked documents, reads workflows back with nodes,
 * participants and documents, and builds a signed Word document once the workflow is approved.
 * CreateAsync opens a transaction, saves the workflow, derives MainId and Name from the generated
 * Id, and calls GenerateNodesAsync. It then reads multipart files from the current HTTP request,
 * uploads them through the storage service, and records Document and DocumentAssociation rows
 * before committing. FinalizeIfCompleteAsync gathers the approved participants, splits them into
 * requester, intermediate signers and final approver, and passes them to
 * GeneratePriceApprovalFinalDocument. Participants and documents are tied to a workflow through
 * the string type "PriceApproval", so the read methods attach them to nodes and workflows by hand.
 */
using System.Text.Json;
using AutoMapper;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Helpers;
using portal.Models;
using portal.Services;

namespace portal.Services;

public class PriceApprovalWorkflowService : BaseWorkflowService<PriceApprovalWorkflow, PriceApprovalWorkflowDTO, PriceApprovalWorkflowCreateDTO, PriceApprovalWorkflowUpdateDTO, PriceApprovalNode, PriceApprovalWorkflowFilterDTO>, IPriceApprovalWorkflowService
{
    /// <summary>
    /// Used only by CreateAsync to read the multipart form of the request being served.
    /// </summary>
    private readonly IHttpContextAccessor _http;
    /// <summary>
    /// Uploads attachments and the generated document, and downloads the template and signature
    /// images.
    /// </summary>
    private readonly IFileStorageService _storage;
    private readonly DocumentOptions _docOpts;
    private readonly string _basePath;
    /// <summary>
    /// Kept in addition to the copy passed to the base constructor.
    /// </summary>
    private readonly ICurrentUserContext _currentUser;

    public PriceApprovalWorkflowService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<PriceApprovalWorkflowService> logger,
        IOptions<DocumentOptions> docOpts,
        IFileStorageService storage,
        ICurrentUserContext currentUser,
        IHttpContextAccessor http) : base(context, mapper, logger, currentUser)
    {
        _docOpts = docOpts.Value;
        _storage = storage;
        _basePath = AppDomain.CurrentDomain.BaseDirectory;
        _currentUser = currentUser;
        // Only the HTTP accessor is null-checked here; a null accessor fails at construction
        // rather than at the first upload.
        _http = http ?? throw new ArgumentNullException(nameof(http));
    }

    /// <summary>
    /// Returns the workflows whose sender is the given employee, with sender and nodes loaded, or
    /// an empty list if there are none. Participants and documents are not attached here.
    /// </summary>
    public async Task<List<PriceApprovalWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId)
    {
        var workflows = await context.PriceApprovalWorkflows
            .Where(wf => wf.SenderId == employeeId)
            .Include(wf => wf.Sender)
            .Include(wf => wf.PriceApprovalNodes)
            .ToListAsync();

        return mapper.Map<List<PriceApprovalWorkflowDTO>>(workflows);
    }

    /// <summary>
    /// Loads every workflow, then fetches the documents for all of them in one query and groups
    /// them in memory, instead of running one query per workflow.
    /// </summary>
    public override async Task<IEnumerable<PriceApprovalWorkflowDTO>> GetAllAsync()
    {
        var workflows = await _dbSet
            .Include(wf => wf.PriceApprovalNodes)
            .Include(wf => wf.Sender)
            .ToListAsync();

        var workflowIds = workflows.Select(wf => wf.Id).ToList();

        // The association table is shared by several entity types, so EntityId matches a workflow
        // only together with EntityType "PriceApproval".
        var docAssociations = await context.DocumentAssociations
            .Where(da => workflowIds.Contains(da.EntityId) && da.EntityType == "PriceApproval")
            .Include(da => da.Document)
            .ToListAsync();

        foreach (var wf in workflows)
        {
            // DocumentAssociations holds the Document objects themselves, not the association
            // rows.
            wf.DocumentAssociations = docAssociations
                .Where(da => da.EntityId == wf.Id)
                .Select(da => da.Document)
                .ToList();
        }
        return mapper.Map<IEnumerable<PriceApprovalWorkflowDTO>>(workflows);
    }

    /// <summary>
    /// Create nodes & notify employee and approver.
    /// </summary>
    public async Task<List<PriceApprovalNodeDTO>> GenerateNodesAsync(PriceApprovalWorkflowCreateDTO dto, PriceApprovalWorkflow workflow)
    {
        // The sender must exist before any node is written; otherwise nothing is added.
        var employee = await context.Employees
                           .FirstOrDefaultAsync(e => e.Id == workflow.SenderId)
                       ?? throw new InvalidOperationException("Không tìm thấy nhân viên gửi trong hệ thống.");

        // At least one approver is required, so the chain always has a signing step after the
        // creation step.
        if (dto.ApproversId == null || dto.ApproversId.Count == 0)
        {
            throw new InvalidOperationException("Thiếu danh sách người duyệt (ApproversId).");
        }

        // Distinct keeps first occurrences in request order, so [5, 7, 5] becomes [5, 7]. That
        // order is the signing order of the nodes below.
        var approverIds = dto.ApproversId.Distinct().ToList();
        var approverDict = await context.Employees.Where(e => approverIds.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e);

        // After de-duplication, a lower count means at least one id matched no employee.
        if (approverDict.Count != approverIds.Count)
        {
            throw new InvalidOperationException("Một hoặc nhiều người duyệt không tồn tại.");
        }

        // Puts the employees back into request order, because the dictionary query has no order of
        // its own.
        var orderedApprovers = approverIds.Select(id => approverDict[id]).ToList();

        var nodes = new List<PriceApprovalNode>();

        // Step zero stands for the sender's submission and starts out Approved. MainId uses the
        // server's local date, for example "AS-S0-" followed by dd.MM.yyyy.
        var createNode = new PriceApprovalNode
        {
            WorkflowId = workflow.Id,
            StepType = PriceApprovalStepType.CreateForm,
            MainId = $"AS-S0-{DateTime.Now:dd.MM.yyyy}",
            Name = "Tạo tờ trình chung",
            Status = GeneralWorkflowStatusType.Approved,
            Description = "Tạo tờ trình chung"
        };
        context.PriceApprovalNodes.Add(createNode);
        // Saved at once so createNode.Id exists before the participant below refers to it.
        await context.SaveChangesAsync();

        // The creator's participant is already approved, with zero turnaround and start, approval
        // and deadline all set to now.
        var creatorParticipant = new WorkflowNodeParticipant
        {
            EmployeeId = employee.Id,
            Order = 0,
            ApprovalDate = DateTime.UtcNow,
            ApprovalStartDate = DateTime.UtcNow,
            ApprovalDeadline = DateTime.UtcNow,
            ApprovalStatus = ApprovalStatusType.Approved,
            TAT = TimeSpan.Zero,
            WorkflowNodeType = "PriceApproval",
            WorkflowNodeId = createNode.Id,
            WorkflowId = workflow.Id
        };
        context.WorkflowNodeParticipants.Add(creatorParticipant);
        await context.SaveChangesAsync();

        createNode.WorkflowNodeParticipants = [creatorParticipant];
        nodes.Add(createNode);

        // One deadline, 48 hours from now, is computed once and shared by every approver node.
        var approvalDeadline = DateTime.UtcNow.AddHours(48);
        for (var i = 0; i < orderedApprovers.Count; i++)
        {
            var appr = orderedApprovers[i];
            // With three approvers, i = 0 and 1 get ApproverSignature and i = 2 gets
            // ApproverSignatureCompleted, with MainIds AS-S1, AS-S2 and AS-S3.
            var isLast = i == orderedApprovers.Count - 1;

            var node = new PriceApprovalNode
            {
                WorkflowId = workflow.Id,
                StepType = isLast ? PriceApprovalStepType.ApproverSignatureCompleted : PriceApprovalStepType.ApproverSignature,
                MainId = $"AS-S{i + 1}-{DateTime.Now:dd.MM.yyyy}",
                Name = (isLast ? "Người duyệt ký (Cuối) - " : "Người duyệt ký - ") + appr.GetDisplayName(),
                Status = GeneralWorkflowStatusType.Pending,
                Description = "Phê duyệt tờ trình"
            };
            context.PriceApprovalNodes.Add(node);
            // Each node is saved before its participant so the participant can carry node.Id.
            await context.SaveChangesAsync();

            var participant = new WorkflowNodeParticipant
            {
                EmployeeId = appr.Id,
                Order = 0,
                ApprovalDate = null,
                ApprovalStartDate = DateTime.UtcNow,
                ApprovalDeadline = approvalDeadline,
                ApprovalStatus = ApprovalStatusType.Pending,
                TAT = null,
                WorkflowNodeType = "PriceApproval",
                WorkflowNodeId = node.Id,
                WorkflowId = workflow.Id
            };
            context.WorkflowNodeParticipants.Add(participant);
            await context.SaveChangesAsync();

            node.WorkflowNodeParticipants = [participant];
            nodes.Add(node);
        }

        // Sender first, then approvers; Distinct drops a repeat when the sender is also an
        // approver. Sender 4 with approvers [7, 4] gives [4, 7].
        workflow.ParticipantIds = new List<int> { employee.Id }
            .Concat(orderedApprovers.Select(a => a.Id))
            .Distinct()
            .ToList();
        
        var participantIds = workflow.ParticipantIds;
        var approverNames = string.Join(", ", orderedApprovers.Select(a => a.GetDisplayName()));
        
        // Lưu events vào memory trước
        var eventsToSend = new List<CreateEvent>();
        
        // One creation event per participant, so the sender and each approver are each notified
        // once.
        foreach (var employeeId in participantIds)
        {
            var ev = new CreateEvent
            {
                WorkflowId = (workflow.MainId?.ToString() ?? workflow.Id.ToString()),
                WorkflowType = "PriceApproval.workflow.created",
                EmployeeId = employeeId,
                ApproverName = approverNames,
                TriggeredBy = employee.GetDisplayName(),
                CreatedAt = DateTime.UtcNow,
                Status = "CREATED",
                EmployeeName = employee.GetDisplayName(),
                AssigneeDetails = ""
            };
            eventsToSend.Add(ev);
        }
        
        // Enqueue từng event (luôn thực hiện, không phụ thuộc vào Hangfire state)
        foreach (var ev in eventsToSend)
        {
            // Each event becomes a background job that calls WorkflowEventHandler.HandleCreation
            // with the event as its argument.
            BackgroundJob.Enqueue<WorkflowEventHandler>(h => h.HandleCreation(ev));
        }
        
        // Persists the ParticipantIds assigned above.
        await context.SaveChangesAsync();
        
        return mapper.Map<List<PriceApprovalNodeDTO>>(nodes);
    }

    /// <summary>
    /// Get nodes & participants by workflowId.
    /// </summary>
    public async Task<IEnumerable<PriceApprovalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId)
    {
        // Returns the workflow's nodes with their participants attached; an unknown workflowId
        // gives an empty sequence.
        var nodes = await context.PriceApprovalNodes
            .Where(n => n.WorkflowId == workflowId)
            .ToListAsync();


        var nodeIds = nodes.Select(n => n.Id).ToList();

        // This query filters participants only by node type. The link to each node happens in
        // memory through WorkflowNodeId.
        var allParticipants = await context.WorkflowNodeParticipants
            .Where(p => p.WorkflowNodeType == "PriceApproval")
            .ToListAsync();

        foreach (var node in nodes)
        {
            node.WorkflowNodeParticipants = allParticipants.Where(p => p.WorkflowNodeId == node.Id).ToList();
        }

        var mappedNodes = mapper.Map<IEnumerable<PriceApprovalNodeDTO>>(nodes);

        // Lấy ra node đầu tiên
        var firstNode = mappedNodes.FirstOrDefault();
        // Logs 0 when the workflow has no nodes or its first node has no participants.
        var participantCount = firstNode?.WorkflowNodeParticipants?.Count() ?? 0;
        logger.LogInformation("first node has {ParticipantCount} participants.", participantCount);

        return mappedNodes;
    }


    /// <summary>
    /// Returns the result of GeneratePriceApprovalFinalDocument, which is true when it completes.
    /// Every refusal is an exception.
    /// </summary>
    public async Task<bool> FinalizeIfCompleteAsync(int workflowId)
    {
        var workflow = await _dbSet
                           .Include(wf => wf.PriceApprovalNodes)
                           .FirstOrDefaultAsync(wf => wf.Id == workflowId)
                       ?? throw new KeyNotFoundException($"Không tìm thấy tờ trình với id: {workflowId}.");

        // A workflow gets only one generated document; this flag is set by
        // GeneratePriceApprovalFinalDocument.
        if (workflow.IsDocumentGenerated)
        {
            throw new InvalidOperationException("Quy trình đã có tài liệu đính kèm, không cần phải lấy bản vật lý lại.");
        }

        // Only a workflow whose every node is approved gets its document.
        if (workflow.Status != GeneralWorkflowStatusType.Approved)
        {
            throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        }

        // The sender is loaded with CompanyInfo and Signature because both feed the template's
        // placeholders and the signature table.
        var employee = await context.Employees
                           .Include(e => e.CompanyInfo)
                           .Include(e => e.Signature)
                           .FirstOrDefaultAsync(e => e.Id == workflow.SenderId)
                       ?? throw new InvalidOperationException($"Employee {workflow.SenderId} not found.");

        // Only approved participants of this workflow, ordered by Id. The last non-sender in this
        // order becomes the final approver.
        var participants = await context.Set<WorkflowNodeParticipant>()
            .Include(p => p.Employee).ThenInclude(e => e.CompanyInfo)
            .Include(p => p.Employee).ThenInclude(e => e.Signature)
            .Where(p => p.WorkflowId == workflowId
                        && p.WorkflowNodeType == "PriceApproval"
                        && p.ApprovalStatus == ApprovalStatusType.Approved)
            .OrderBy(p => p.Id)
            .ToListAsync();

        if (!participants.Any())
        {
            throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        }

        var nodeDict = workflow.PriceApprovalNodes.ToDictionary(n => n.Id, n => n);

        // Removing the sender drops the creator's step-zero participant, and also the sender's own
        // row if the sender was also an approver.
        var approversInfo = participants
            .Where(p => p.EmployeeId != workflow.SenderId)
            .Select(p =>
            {
                // If the node is not among the loaded nodes, node stays null and Comment is null.
                nodeDict.TryGetValue(p.WorkflowNodeId, out var node);
                return new ApproverSignatureInfo
                {
                    Employee = p.Employee,
                    ApprovalDate = p.ApprovalDate ?? p.ApprovalStartDate ?? DateTime.UtcNow,
                    Comment = node?.Comment
                };
            })
            .ToList();

        if (!approversInfo.Any())
        {
            throw new InvalidOperationException("Không tìm thấy người duyệt nào trong hệ thống.");
        }

        // The last approver signs at a separate bookmark and is removed from the table signers.
        // With approvers A, B, C, the table gets requester, A, B, and C signs at the bookmark.
        var finalApprover = approversInfo.Last().Employee;
        var signersWithRequester = new List<ApproverSignatureInfo>();
        var createNode = workflow.PriceApprovalNodes
            .FirstOrDefault(n => n.StepType == PriceApprovalStepType.CreateForm);
        // The requester's signing date is the workflow's creation time, and the comment comes from
        // the CreateForm node if one exists.
        var requesterInfo = new ApproverSignatureInfo
        {
            Employee = employee,
            ApprovalDate = workflow.CreatedAt,
            Comment = createNode?.Comment
        };
        signersWithRequester.Add(requesterInfo);
        // Filtering by employee id also removes any other row belonging to the final approver.
        signersWithRequester.AddRange(approversInfo.Where(ai => ai.Employee.Id != finalApprover.Id));

        logger.LogError("Signers (including requester) found: {Names}",
            string.Join(", ", signersWithRequester.Select(a => a.Employee.GetDisplayName())));
        logger.LogError("Final approver (GD): {Name}", finalApprover.GetDisplayName());

        return await GeneratePriceApprovalFinalDocument(employee, signersWithRequester, finalApprover, workflow);
    }


    /// <summary>
    /// Every database write below, including those in GenerateNodesAsync on the same context, stays
    /// inside this transaction until the commit.
    /// </summary>
    public override async Task<PriceApprovalWorkflowDTO> CreateAsync(PriceApprovalWorkflowCreateDTO dto)
    {
        // ✅ Transaction created BUT NOT COMMITTED YET
        await using var tx = await context.Database.BeginTransactionAsync();

        try
        {
            // 1 Validate & create Workflow, generate Nodes
            var entity = mapper.Map<PriceApprovalWorkflow>(dto);

            // Requires at least one approver before anything is written.
            if (dto.ApproversId == null || dto.ApproversId.Count == 0)
            {
                throw new InvalidOperationException("Cần ít nhất 1 người duyệt.");
            }

            var approvers = await context.Employees.Where(e => dto.ApproversId.Contains(e.Id)).ToListAsync();
            // Compares against the raw list, so duplicate ids also fail. [3, 3] matches one
            // employee, and 1 != 2 throws.
            if (approvers.Count != dto.ApproversId.Count)
            {
                throw new InvalidOperationException("Một hoặc nhiều ApproverId không tồn tại.");
            }

            context.PriceApprovalWorkflows.Add(entity);
            // Saved first so the database assigns entity.Id, which MainId and Name are built from.
            await context.SaveChangesAsync(); // ✅ No commit

            // For Id 42, MainId becomes the four-digit local year followed by "/42/TTC".
            entity.MainId = $"{DateTime.Now:yyyy}/{entity.Id}/TTC";
            entity.Name = $"Tờ trình chung số {entity.Id}, năm {DateTime.Now:yyyy}";
            await context.SaveChangesAsync(); // ✅ No commit

            // Runs after MainId is set, so the creation events carry MainId.
            var nodes = await GenerateNodesAsync(dto, entity);

            // 2) Save multiple files - Use direct HttpContext access instead of SimpleFormHelper
            // This ensures we read files from the original HTTP request, not from serialized parameters
            if (_http == null)
            {
                throw new InvalidOperationException("IHttpContextAccessor is null.");
            }

            var httpContext = _http.HttpContext 
                            ?? throw new InvalidOperationException("HttpContext is null.");
            
            // Only form-encoded requests are read; any other content type is treated as having no
            // files.
            var form = httpContext.Request.HasFormContentType 
                ? await httpContext.Request.ReadFormAsync() 
                : null;
            
            var formFiles = form?.Files;
            
            logger.LogInformation("[Docs] Multipart files count = {count}", formFiles?.Count ?? 0);

            if (formFiles != null && formFiles.Count > 0)
            {
                // 2.1) Kích thước file + (đường dẫn lưu) cho từng file
                var employee = await context.Employees.FirstAsync(e => e.Id == entity.SenderId);

                // Build list of files to upload
                var buffers = new List<(byte[] data, string storagePath, long size, string rawName, string publicUrl, string description)>();
                
                foreach (var file in formFiles)
                {
                    // Backslashes are turned into slashes so GetFileName drops any client-side
                    // folders. "C:\docs\quote.pdf" becomes "quote.pdf".
                    var baseName = Path.GetFileName((file.FileName ?? string.Empty).Replace("\\", "/"));
                    // Blank names, "." and ".." are replaced by a random GUID-based name so the
                    // storage path always ends in a real file name.
                    var fileName = string.IsNullOrWhiteSpace(baseName) || baseName.Trim() == "." || baseName.Trim() == ".."
                        ? $"file-{Guid.NewGuid():N}"
                        : baseName;

                    var remotePath = $"2_THU_MUC_CHUNG/Ho_So/{DateTime.UtcNow:yyyy}/{fileName}".Replace("\\", "/");
                    // Each file is buffered as bytes so it can be read again for single uploads if
                    // the batch upload falls short.
                    await using var temp = new MemoryStream();
                    await file.CopyToAsync(temp);
                    var bytes = temp.ToArray();

                    // The tuple carries the storage path for upload, the request-reported length,
                    // and a year-based location string stored on the Document.
                    buffers.Add((bytes, remotePath, file.Length, fileName, $"__groupfolders/1/Ho_So/{DateTime.UtcNow:yyyy}/{fileName}", $"Tài liệu đính kèm tờ trình #{entity.Id}"));
                }

                // 2.3) MULTI-UPLOAD trả về TẤT CẢ /files/{token}
                List<string> publicUrls;
                try
                {
                    // Khuyến nghị: mỗi lần gọi mới để tránh bị dispose khi controller kết thúc
                    var batchPairs = buffers.Select(b => 
                        ((Stream)new MemoryStream(b.data, writable: false), b.storagePath)
                    ).ToList();
                    
                    // The URLs are expected to be one per pair and in pair order, because they are
                    // matched to buffers by index below.
                    publicUrls = await _storage.MultipleUploadAsync(batchPairs);

                    // Dispose streams
                    foreach (var (stream, _) in batchPairs)
                    {
                        try
                        { stream.Dispose(); } catch {
                            // ignored
                        }
                    }

                    logger.LogInformation("[Docs] MultipleUploadAsync returned: {count}", publicUrls?.Count ?? 0);
                }
                catch (Exception ex)
                {
                    // An exception leaves an empty list, which forces the per-file fallback below.
                    logger.LogError(ex, "[Docs] MultipleUploadAsync exception → will fallback to single uploads.");
                    publicUrls = new List<string>();
                }

                // Also used when the count does not match. With 3 files and 2 URLs, all 3 files
                // are uploaded again one by one.
                if (publicUrls == null || publicUrls.Count != buffers.Count)
                {
                    // FALLBACK — upload từng file nếu multi trả về không đủ/thiếu
                    publicUrls = new List<string>(buffers.Count);
                    foreach (var b in buffers)
                    {
                        await using var temp = new MemoryStream(b.data, writable: false);
                        var url = await _storage.UploadAsync(temp, b.storagePath);

                        publicUrls.Add(url);
                    }
                }

                // buffers[i] is paired with publicUrls[i], so both lists must keep the same order.
                for (int i = 0; i < buffers.Count; i++)
                {
                    var (_, storagePath, size, _, location, desc) = buffers[i];
                    var publicUrl = publicUrls[i];

                    string? mime = null;
                    try
                    {
                        // The MIME type comes from the file extension only; if the extension is
                        // unknown or lookup fails, mime stays null.
                        var provider = new FileExtensionContentTypeProvider();
                        if (provider.TryGetContentType(storagePath, out var ct)) mime = ct;
                    }
                    catch
                    {
                        // ignored
                    }

                    // Url keeps the storage path, PublicUrl keeps what the storage service
                    // returned, and Location keeps the tuple's location string.
                    var newDoc = new Document
                    {
                        Name = Path.GetFileName(storagePath),
                        Description = desc,
                        PublicUrl = publicUrl,
                        Url = storagePath,
                        TemplateKey = null,
                        FileExtension = Path.GetExtension(storagePath),
                        SizeInBytes = size,
                        Status = DocumentStatusEnum.Approved,
                        Version = "1.0",
                        Tag = [],
                        Category = DocumentCategoryEnum.Proposal,
                        Location = location,
                        MimeType = mime
                    };
                    
                    context.Documents.Add(newDoc);
                    // Saved first so newDoc.Id exists for the association row.
                    await context.SaveChangesAsync();

                    context.DocumentAssociations.Add(new DocumentAssociation
                    {
                        DocumentId = newDoc.Id,
                        EntityType = "PriceApproval",
                        EntityId = entity.Id
                    });
                    await context.SaveChangesAsync();

                    logger.LogInformation("[Docs] Saved Document #{docId} for workflow #{wfId}", newDoc.Id, entity.Id);
                }
            }
            else
            {
                logger.LogInformation("[Docs] No files attached in multipart request.");
            }

            // 4) Return Final DTO
            var wf = await context.PriceApprovalWorkflows
                .Include(w => w.Sender)
                .Include(w => w.PriceApprovalNodes)
                .FirstAsync(w => w.Id == entity.Id);

            // Lấy hết participant 1 lần
            var nodeIds = wf.PriceApprovalNodes.Select(n => n.Id).ToList();

            // Participants are fetched once for all node ids and then split per node in memory.
            var participants = await context.WorkflowNodeParticipants
                .Where(p => nodeIds.Contains(p.WorkflowNodeId) &&
                            p.WorkflowNodeType == "PriceApproval")
                .Include(p => p.Employee)
                .ToListAsync();

            foreach (var node in wf.PriceApprovalNodes)
            {
                // ✅ Chỉ gán participant thuộc đúng nút này
                node.WorkflowNodeParticipants = participants
                    .Where(p => p.WorkflowNodeId == node.Id)
                    .ToList();
            }

            // The DTO is built before the commit, and the commit follows only if every step above
            // succeeded. Any exception rolls back and is rethrown.
            var finalDto = mapper.Map<PriceApprovalWorkflowDTO>(wf);

            // ✅ ✅ ✅ COMMIT HERE — EVERYTHING COMPLETE
            await tx.CommitAsync();

            return finalDto;
        }
        catch
        {
            // ❌ ❌ ❌ ROLLBACK IF ANYTHING FAILS
            await tx.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id. Otherwise returns the workflow with nodes,
    /// participants with their employees, and attached documents.
    /// </summary>
    public override async Task<PriceApprovalWorkflowDTO> GetByIdAsync(int id)
    {
        // 1) Nạp đầy đủ: workflow + nodes
        var workflow = await context.PriceApprovalWorkflows
                           .Include(wf => wf.PriceApprovalNodes)
                           .Include(wf => wf.Sender)
                           .FirstOrDefaultAsync(wf => wf.Id == id)
                       ?? throw new KeyNotFoundException($"Không tìm thấy tờ trình với id: {id}.");

        // 2) Lấy đúng participants theo worklow
        var nodeIds = workflow.PriceApprovalNodes.Select(n => n.Id).ToList();

        // Restricted to this workflow's node ids and the "PriceApproval" node type, then split per
        // node below.
        var participants = await context.WorkflowNodeParticipants
            .Where(p => nodeIds.Contains(p.WorkflowNodeId) &&
                        p.WorkflowNodeType == "PriceApproval")
            .Include(p => p.Employee)
            .ToListAsync();

        // 3) Gán participants vào từng node
        foreach (var node in workflow.PriceApprovalNodes)
        {
            node.WorkflowNodeParticipants = participants
                .Where(p => p.WorkflowNodeId == node.Id)
                .ToList();
        }

        var wf = workflow;

        // The documents are stored in DocumentAssociations as Document objects, in the same way as
        // in GetAllAsync.
        wf.DocumentAssociations = await context.DocumentAssociations
            .Where(da => da.EntityId == workflow.Id && da.EntityType == "PriceApproval")
            .Include(da => da.Document)
            .Select(da => da.Document)
            .ToListAsync();

        // 3) Map sang DTO như bình thường
        var dto = mapper.Map<PriceApprovalWorkflowDTO>(workflow);
        // Joins last, middle and first names with spaces; a null middle name leaves two spaces.
        dto.SenderName = $"{workflow.Sender.LastName} {workflow.Sender.MiddleName} {workflow.Sender.FirstName}";
        dto.SenderMainId = workflow.Sender.MainId;

        // 4) Return
        return dto;
    }
    
    /// <summary>
    /// Needs every signer and the final approver to have a signature path. It fills the template,
    /// uploads the result, and records the document with IsDocumentGenerated set in one save.
    /// </summary>
    public async Task<bool> GeneratePriceApprovalFinalDocument(
      Employee employee,
      List<ApproverSignatureInfo> signers,
      Employee finalApprover,
      PriceApprovalWorkflow workflow)
    {
        var serviceFullName = GetType().Name;
        // For this class, "PriceApprovalWorkflowService" is split at "Workflow" and the first
        // piece is "PriceApproval". That key selects the template Document and becomes the
        // association's EntityType.
        var TemplateKey = serviceFullName.Split(new string[]
        {
            "Node", "Service", "Workflow"
        }, StringSplitOptions.None)[0];

        logger.LogError("Generating final document for workflow {WorkflowId} with template key {TemplateKey}", workflow.Id, TemplateKey);

        // 1) Lấy template & metadata
        var templateDocMetadata = await context.Documents
                                      .FirstOrDefaultAsync(d => d.TemplateKey == TemplateKey)
                                  ?? throw new InvalidOperationException("Không tìm thấy biểu mẫu tờ trình duyệt chung.");

        var today = DateTime.UtcNow;
        // The template is downloaded from the Url recorded on its Document row.
        var templateDoc = await _storage.DownloadAsync(templateDocMetadata.Url);

        // 2) Tải chữ ký cho từng người duyệt (trước đó)
        foreach (var si in signers)
        {
            // Every signer is checked before anything is uploaded, so a missing signature fails
            // with no file or row written.
            if (si.Employee.Signature?.StoragePath == null)
            {
                throw new InvalidOperationException($"Employee {si.Employee.Id} does not have a signature.");
            }

            // Each signature is copied into a MemoryStream on the signer object, which the table
            // inserter reads later.
            si.SignatureStream = await FileHandling
                .ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(si.Employee.Signature.StoragePath));
        }

        if (finalApprover.Signature?.StoragePath == null)
        {
            throw new InvalidOperationException($"Approver {finalApprover.Id} does not have a signature.");
        }

        var finalApproverSignature = await FileHandling
            .ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(finalApprover.Signature.StoragePath));

        // 3) Tên & đường dẫn xuất
        var Location = "To_Trinh";
        var year = today.Year;

        // For workflow 42 this gives "42-", then the UTC date as yyyy-MM-dd, then
        // "-To_Trinh-TTC-", the sender's MainId and "-v01.docx".
        var newFileName = $"{workflow.Id}-{today:yyyy-MM-dd}-{Location}-TTC-{employee.MainId}-v01{".docx"}";
        // Path.Combine uses the platform separator, so backslashes are replaced to keep the
        // storage path in slash form.
        var newPublicUrl = Path.Combine("7_KHOI_NOI_CHINH_HANH_CHINH",
            "01_HANH_CHINH",
            "To_Trinh_Chung",
            "To_Trinh",
            year.ToString(),
            newFileName).Replace("\\", "/");
        // With one argument, Path.Combine returns it unchanged, so newUrl ends up equal to
        // newPublicUrl.
        var newUrl = Path.Combine(newPublicUrl.Replace("\\", "/")).Replace("\\", "/");

        // 4) Thay placeholder
        var placeholders = new Dictionary<string, (string Value, bool KeepStyle)>
        {
            // Each key maps to its text and a KeepStyle flag; only approverPosition keeps style.
            // Null About and Comment become empty strings.
            ["about"] = (workflow.About ?? "", false), // IS
            ["approverComment"] = (workflow.Comment ?? "", false), // IS
            ["employeeName"] = (employee.GetDisplayName(), false),
            ["employeePosition"] = (employee.CompanyInfo?.Position ?? "", false),
            ["project"] = (workflow.ProjectName, false),
            ["description"] = (workflow.Description, false), // IS
            ["reason"] = (workflow.Reason, false), // IS
            ["proposal"] = (workflow.Proposal, false), // IS
            ["employeeSignDate"] = (workflow.CreatedAt.ToString("dd/MM/yyyy"), false),
            ["employeeFullNameBottom"] = (employee.GetDisplayName(), false),
            ["approverPosition"] = (finalApprover.CompanyInfo?.Position ?? "", true),
            ["approverName"] = (finalApprover.GetDisplayName().ToUpperInvariant(), false),
            ["approverSignDate"] = (today.ToString("dd/MM/yyyy"), false),
            ["approverFullName"] = (finalApprover.GetDisplayName().ToUpperInvariant(), false),
        };


        // The template is copied into a MemoryStream so the helpers can edit it in place and pass
        // it along.
        var ms = await FileHandling.ToMemoryStreamAsync(templateDoc);
        WordBookmarkReplacer.ReplacePlaceholders(ms, placeholders);
        // The inserter returns a stream that replaces ms, so later steps work on its output.
        ms = await WordApproverSignaturesTableInserter
            .InsertApproverSignaturesRowsByMarkerAsync(ms, "TEMPLATE_SIGN_ROW", signers, 3);

        // 6) Chèn chữ ký Giám đốc theo bookmark
        ms = await WordSignatureBookmarkHelper.InsertSignatureAtBookmarkWithSizeAsync(
            ms, "finalApproverSign", finalApproverSignature, width: 3.0, height: 1.0);

        // An empty or null URL stops here, before any database row is added.
        var resultUrl = await _storage.UploadAsync(ms, newPublicUrl);
        if (string.IsNullOrEmpty(resultUrl))
            throw new InvalidOperationException("Tải file lên thất bại. Server bị quá tải.");

        // Built only after the upload succeeds, with the stored path and the template's tags.
        var newDoc = new Document
        {
            Name = newFileName,
            PublicUrl = resultUrl,
            Url = newUrl,
            TemplateKey = null, // cố định
            Description = "Mẫu tờ trình phép của " + employee.GetDisplayName(),
            FileExtension = ".docx",
            SizeInBytes = templateDoc.Length,
            Status = DocumentStatusEnum.Approved,
            Version = "1.0",
            Tag = templateDocMetadata.Tag,
            Category = DocumentCategoryEnum.Proposal,
            Location = Location
        };


        // 8) Liên kết tài liệu & đánh dấu đã tạo
        var docAssoc = new DocumentAssociation
        {
            Document = newDoc,
            EntityType = TemplateKey,
            EntityId = workflow.Id
        };

        // Setting this flag makes FinalizeIfCompleteAsync refuse a second generation for this
        // workflow.
        workflow.IsDocumentGenerated = true;
        context.Entry(workflow).State = EntityState.Modified;

        context.Documents.Add(newDoc);
        context.DocumentAssociations.Add(docAssoc);

        // The document, its association and the flag are written in a single save.
        await context.SaveChangesAsync();

        return true;
    }
}
