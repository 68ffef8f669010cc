/*
 * Manages vendor proposal approval workflows on top of a generic workflow base. It creates a
 * workflow with its vendors, builds a fixed six-step approval chain, reads workflows and nodes
 * back with their participants, and produces a final Word document once every step is approved.
 * CreateAsync runs inside one database transaction. It saves the workflow first to obtain its Id,
 * then calls GenerateNodesAsync, which inserts the nodes before their participants because
 * participants need the node Ids. FinalizeIfCompleteAsync is the closing step: it marks the
 * workflow approved and calls GenerateVendorProposalDocumentAsync, which fills a stored template,
 * uploads it and links it to the workflow.
 */
using AutoMapper;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Helpers;
using portal.Models;

namespace portal.Services;

/// <summary>
/// Specializes the base workflow service for vendor proposals. It overrides listing, creation and
/// lookup by Id, and adds node generation, finalization and document generation.
/// </summary>
public class VendorProposalWorkflowService : BaseWorkflowService<VendorProposalWorkflow, VendorProposalWorkflowDTO, CreateVendorProposalWorkflowDTO, UpdateVendorProposalWorkflowDTO, VendorProposalNode, VendorProposalFilterDTO>, IVendorProposalWorkflowService
{
    private readonly IFileStorageService _storage;
    private readonly DocumentOptions _docOpts;
    private readonly ICurrentUserContext _current;
    private readonly ApplicationDbContext _context;
    private readonly IMapper _mapper;
    private readonly ILogger<VendorProposalWorkflowService> _logger;
    private readonly IPositionService _positionService;
    /// <summary>
    /// Dependencies are kept in this class's own fields as well as passed to the base constructor,
    /// so the methods here use _context and _mapper directly.
    /// </summary>
    public VendorProposalWorkflowService(ApplicationDbContext context, IMapper mapper, ILogger<VendorProposalWorkflowService> logger,
    IOptions<DocumentOptions> docOpts, IFileStorageService storage, ICurrentUserContext current, IPositionService positionService) : base(context, mapper, logger, current)
    {
        _context = context;
        _mapper = mapper;
        _logger = logger;
        _storage = storage;
        // The options value is read once, at construction.
        _docOpts = docOpts.Value;
        _current = current;
        _positionService = positionService;
    }

    /// <summary>
    /// Builds the six approval nodes for a newly saved workflow, attaches a participant to each
    /// node and records the distinct participant employee ids on the workflow. Expects workflow.Id
    /// to be set already, as CreateAsync does by saving first; dto is not read here.
    /// </summary>
    public async Task<List<VendorProposalNodeDTO>> GenerateNodesAsync(CreateVendorProposalWorkflowDTO dto, VendorProposalWorkflow workflow)
    {
        // The sender is loaded with supervisor links. A missing sender throws, which makes
        // CreateAsync roll back its transaction.
        var sender = await _context.Employees
            .Include(e => e.Supervisor)
            .Include(e => e.DeputySupervisor)
            .FirstOrDefaultAsync(e => e.Id == workflow.SenderId) ?? throw new InvalidOperationException("Không tìm thấy người gửi.");

        var GeneralDirector = sender.DeputySupervisor;

        // Step order fixes node order and index. The creation step starts Approved, the first
        // reviewer starts Pending, and the remaining four start Onwaiting.
        var steps = new List<(string Name, VendorProposalStepType StepType, GeneralWorkflowStatusType Status)>
        {
            ("Tạo tờ trình đề xuất NCC", VendorProposalStepType.Procurement, GeneralWorkflowStatusType.Approved),
            ("GĐ K.DA duyệt kỹ thuật", VendorProposalStepType.HeadOfProjectDivision, GeneralWorkflowStatusType.Pending),
            ("GĐ K.KD duyệt giá", VendorProposalStepType.SaleDepartment, GeneralWorkflowStatusType.Onwaiting),
            ("GĐ K.TC-KT duyệt điều khoản", VendorProposalStepType.AccountantDepartment, GeneralWorkflowStatusType.Onwaiting),
            ("PTGĐ duyệt ", VendorProposalStepType.DeputyGeneralDirector, GeneralWorkflowStatusType.Onwaiting),
            ("TGĐ duyệt ", VendorProposalStepType.GeneralDirector, GeneralWorkflowStatusType.Onwaiting),
        };

        var nodes = new List<VendorProposalNode>();

        for (int i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            // MainId example: workflow 42 at step index 3 gives "VPW-42-N3-" followed by the local
            // day, month and four-digit year.
            var node = new VendorProposalNode
            {
                WorkflowId = workflow.Id,
                StepType = step.StepType,
                Name = step.Name,
                Description = step.Name ,
                MainId = $"VPW-{workflow.Id}-N{i}-{DateTime.Now:ddMMyyyy}",
                Status = step.Status,
                WorkflowNodeParticipants = new List<WorkflowNodeParticipant>()
            };
            nodes.Add(node);
        }

        // Nodes are saved before participants are built so that nodes[i].Id holds
        // database-generated keys.
        _context.VendorProposalNodes.AddRange(nodes);
        await _context.SaveChangesAsync();

        //  Gán người phê duyệt cho từng node
        List<Employee> allHeadEmployeesList = new List<Employee>()
        {
            sender,sender,sender,sender,sender,sender
        };
        //  Danh sách participant
        var participants = new List<WorkflowNodeParticipant>
        {
            // Node 0: Người gửi — đã duyệt
            new WorkflowNodeParticipant
            {
                // The creation step's participant is the sender, stored as already approved with a
                // UTC timestamp.
                EmployeeId = sender.Id,
                WorkflowId = workflow.Id,
                WorkflowNodeId = nodes[0].Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Approved,
                ApprovalDate = DateTime.UtcNow,
            },
            
            // Node 1: Phòng ban người gửi
            new WorkflowNodeParticipant
            {
                EmployeeId = allHeadEmployeesList[1].Id,
                WorkflowId = workflow.Id,
                WorkflowNodeId = nodes[1].Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Pending
            }
        };

        // Node 2: Cross-Division
        if (allHeadEmployeesList[2] != null)
        {
            // Every slot in allHeadEmployeesList is the sender, which is non-null after the throw
            // above. So this add and the three later guarded adds all run, giving six
            // participants, all for the sender.
            participants.Add(new WorkflowNodeParticipant
            {
                EmployeeId = allHeadEmployeesList[2].Id,
                WorkflowId = workflow.Id,
                WorkflowNodeId = nodes[2].Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Pending
            });
        }

        // Node 3: Division-Level
        if (allHeadEmployeesList[3] != null)
        {
            participants.Add(new WorkflowNodeParticipant
            {
                EmployeeId = allHeadEmployeesList[3].Id,
                WorkflowNodeId = nodes[3].Id,
                WorkflowId = workflow.Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Pending
            });
        }

        // Node 4: Deputy General
        if (allHeadEmployeesList[4] != null)
        {
            participants.Add(new WorkflowNodeParticipant
            {
                EmployeeId = allHeadEmployeesList[4].Id,
                WorkflowNodeId = nodes[4].Id,
                WorkflowId = workflow.Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Pending
            });
        }

        // Node 5: General Director
        if (allHeadEmployeesList[5] != null)
        {
            participants.Add(new WorkflowNodeParticipant
            {
                EmployeeId = allHeadEmployeesList[5].Id,
                WorkflowNodeId = nodes[5].Id,
                WorkflowId = workflow.Id,
                WorkflowNodeType = "VendorProposal",
                ApprovalStatus = ApprovalStatusType.Pending
            });
        }

        //  Bulk insert toàn bộ participants
        _context.WorkflowNodeParticipants.AddRange(participants);
        await _context.SaveChangesAsync(); // Cần ID của participant

        //  Gán vào workflow.ParticipantIds
        workflow.ParticipantIds = participants
            .Select(p => p.EmployeeId)
            .Distinct()
            .ToList();

        // Persists ParticipantIds. Because every participant is the sender, Distinct leaves a
        // single id.
        await _context.SaveChangesAsync();

        //  Trả DTO
        return _mapper.Map<List<VendorProposalNodeDTO>>(nodes);
    }

    /// <summary>
    /// Returns a workflow's nodes with participants and their employees. Nodes come from one query
    /// and participants from a second one filtered by node type. The participants are then grouped
    /// in memory onto each node, replacing the collection the Include loaded, so the query count
    /// does not grow with the number of nodes.
    /// </summary>
    public async Task<IEnumerable<VendorProposalNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId)
    {
        var nodes = await _context.VendorProposalNodes
            .Where(n => n.WorkflowId == workflowId)
            .Include(n => n.WorkflowNodeParticipants) // load navigation property
            .ToListAsync();

        // manually load Employee data for participants
        var nodeIds = nodes.Select(n => n.Id).ToList();
        // Participant rows carry a node id plus a node type string, so the type filter keeps out
        // rows of other node kinds that share a numeric node id.
        var allParticipants = await _context.WorkflowNodeParticipants
            .Where(p => nodeIds.Contains(p.WorkflowNodeId) && p.WorkflowNodeType == "VendorProposal")
            .Include(p => p.Employee)
            .ToListAsync();

        foreach (var node in nodes)
        {
            node.WorkflowNodeParticipants = allParticipants
                .Where(p => p.WorkflowNodeId == node.Id)
                .ToList();
        }

        return _mapper.Map<List<VendorProposalNodeDTO>>(nodes);
    }


    /// <summary>
    /// Marks a workflow approved and generates its final document once every node is approved.
    /// Returns false, changing nothing, while any node is not yet Approved. Throws if the workflow
    /// is missing or none of its participants has approved. A workflow with no nodes passes the
    /// node check, since All on an empty set is true.
    /// </summary>
    public async Task<bool> FinalizeIfCompleteAsync(int workflowId)
    {
        var workflow = await _context.VendorProposalWorkflows
            .Include(w => w.VendorProposalNodes)
            .FirstOrDefaultAsync(w => w.Id == workflowId)
            ?? throw new InvalidOperationException($"Không tìm thấy workflow: {workflowId}");
        _logger.LogInformation("Finalizing Vendor Proposal Workflow {WorkflowId} with status {Status}", workflow.Id, workflow.Status);
        // 1. Node nào cuối cùng approve
        var lastApprovedParticipant = _context.Set<WorkflowNodeParticipant>()
                .Where(p => p.WorkflowId == workflowId
                          && p.WorkflowNodeType == "VendorProposal"
                          && p.ApprovalStatus == ApprovalStatusType.Approved)
                .OrderByDescending(p => p.Id)  // Lấy participant cuối cùng
                .FirstOrDefault() ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
        // 2. Kiểm tra tất cả nodes đã approved
        var allNodesApproved = workflow.VendorProposalNodes.All(n => n.Status == GeneralWorkflowStatusType.Approved);

        // The participant lookup above runs first, so a workflow with no approved participant
        // raises an exception rather than returning false.
        if (!allNodesApproved)
        {
            return false;
        }

        // 3. Cập nhật trạng thái workflow
        workflow.Status = GeneralWorkflowStatusType.Approved;
        workflow.IsDocumentGenerated = true;

        // The called method saves the context itself, which also writes the Approved status set
        // above. If it throws first (missing template or signature, failed upload), nothing here
        // is saved and the exception propagates.
        var isDocGenerated = await GenerateVendorProposalDocumentAsync(workflow);

        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Filters by project and status in the database, then loads every match with vendors, project,
    /// sender and nodes. The matches are mapped to DTOs, and the standard query options and paging
    /// are applied to that in-memory list, so all matching rows are fetched before paging.
    /// </summary>
    public override async Task<PagedResponse<VendorProposalWorkflowDTO>> GetAllAsync(VendorProposalFilterDTO filter)
    {
        var entities = _dbSet
            .Include(w => w.Vendors)
            .Include(w => w.CompanyProject)
            .Include(w => w.Sender)
            .Include(w => w.VendorProposalNodes)
            .AsQueryable();

        // A filter field left null adds no condition; with neither set, every workflow is loaded.
        if (filter.ProjectId.HasValue)
            entities = entities.Where(w => w.CompanyProjectId == filter.ProjectId);

        if (filter.Status.HasValue)
            entities = entities.Where(w => w.Status == filter.Status);


        var workflows = await entities.ToListAsync();

        var dtos = _mapper.Map<IEnumerable<VendorProposalWorkflowDTO>>(workflows).AsQueryable();

        dtos = dtos.ApplyStandardQueryDTO(filter);

        return await dtos.ApplyPaginationAsync(filter);
    }


    /// <summary>
    /// Creates the workflow, its vendors and its approval nodes in one transaction. Any exception
    /// rolls all of it back and is rethrown.
    /// </summary>
    public override async Task<VendorProposalWorkflowDTO> CreateAsync(CreateVendorProposalWorkflowDTO dto)
    {
        await using var trx = await _context.Database.BeginTransactionAsync();
        try
        {
            // Tạo workflow cơ bản
            var workflow = _mapper.Map<VendorProposalWorkflow>(dto);
            _context.VendorProposalWorkflows.Add(workflow);
            // This first save assigns workflow.Id, which MainId, Name, the vendor foreign keys and
            // the nodes all need.
            await _context.SaveChangesAsync();
            // Example: Id 42 gives "VP-", the four-digit local year, a slash and 42. MainId and
            // Name are written by the next SaveChanges.
            workflow.MainId = $"VP-{DateTime.Now:yyyy}/{workflow.Id}" ;

            // gán tên cho workflow
            workflow.Name = $"Đề xuất chọn NCC số {workflow.Id}/{DateTime.Now:yyyy}";

            // Thêm các vendor nếu có
            if (dto.Vendors != null)
            {
                // A null vendor list is skipped; otherwise each vendor is mapped and tied to the
                // new workflow by its Id.
                foreach (var vendorDto in dto.Vendors)
                {
                    var vendor = _mapper.Map<VendorProposalVendor>(vendorDto);
                    vendor.VendorProposalWorkflowId = workflow.Id;
                    _context.VendorProposalVendors.Add(vendor);
                }
            }
            await _context.SaveChangesAsync();
            // 3. Sinh nodes
            var nodes = await GenerateNodesAsync(dto, workflow);

            // Commits only after nodes and participants are saved, because the saves in
            // GenerateNodesAsync run inside this transaction.
            await trx.CommitAsync();

            // The returned DTO's node list is set from the node DTOs produced by
            // GenerateNodesAsync.
            var returnDTO = _mapper.Map<VendorProposalWorkflowDTO>(workflow);
            returnDTO.VendorProposalNodes = nodes;
            return returnDTO;
        }
        catch
        {
            await trx.RollbackAsync();
            throw;
        }
    }
    /// <summary>
    /// Fills the shared template with workflow data, uploads it under a year-based path, and
    /// records a Document plus a DocumentAssociation linking it to the workflow. A missing
    /// template, sender or signature, or a failed upload, throws before anything is saved.
    /// </summary>
    public async Task<bool> GenerateVendorProposalDocumentAsync(
        VendorProposalWorkflow workflow)
    {
        // 1. instance chuyển 1 bước chung 
        var TemplateKey = this.GetType().Name.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];
        // TemplateKey example: the type name VendorProposalWorkflowService, split on "Node",
        // "Service" or "Workflow", leaves "VendorProposal" as its first piece. That same string
        // becomes the association's EntityType, which matches the filter in GetByIdAsync.
        _logger.LogError("Generating final document for workflow {WorkflowId} with template key {TemplateKey}", workflow.Id, TemplateKey);
        // 2. Lấy metadata mẫu chung
        var templateDocMetadata = await _context.Documents
            .FirstOrDefaultAsync(d => d.TemplateKey == TemplateKey);

        var today = DateTime.UtcNow;
        if (templateDocMetadata == null)
            throw new InvalidOperationException("Không tìm thấy biểu mẫu tờ trình duyệt chung.");

        List<Employee> approverEmployees;
        var sender = await _context.Employees
            .Include(e => e.Signature)
            .Include(e => e.DeputySupervisor)
            .Include(e => e.Supervisor)
            .FirstOrDefaultAsync(e => e.Id == workflow.SenderId) ?? throw new InvalidOperationException("Không tìm thấy người gửi.");
        // All six approver entries are the sender, so the loop below downloads the sender's
        // signature six times. A sender without a signature storage path throws.
        approverEmployees = new List<Employee>() { sender, sender, sender, sender, sender, sender };

        List<MemoryStream> memorySignature = new List<MemoryStream>(); // Lưu danh sách chữ ký dưới dạng MemoryStream
        // Lặp qua danh sách phê duyệt để tải chữ ký
        foreach (var em in approverEmployees)
        {
            var path = em.Signature?.StoragePath;
            _logger.LogInformation("Downloading signature for employee {EmployeeId} from path {Path}", em.Id, path);
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException($"Approver {em.Id} does not have a signature.");
            }
            var signature = await _storage.DownloadSignatureAsync(path);
            var memorystream = await FileHandling.ToMemoryStreamAsync(signature);
            memorySignature.Add(memorystream);
        }


        // chuẩn bị đường dẫn file mới
        var Location = "So_Sanh_Gia";
        var year = today.Year;
        const string extension = ".docx";
        // File name example: workflow 42 gives "42-", the UTC date as yyyy-MM-dd,
        // "-So_Sanh_Gia-SSG-NCC-", the sender's MainId and "-v01.docx".
        var newFileName = $"{workflow.Id}-{today:yyyy-MM-dd}-{Location}-SSG-NCC-{sender.MainId}-v01{extension}";
        // Path.Combine uses the platform separator, so backslashes are replaced with slashes to
        // keep storage paths uniform. newUrl ends up equal to newPublicUrl.
        var newPublicUrl = Path.Combine("4_KHOI_DU_AN", "01_MUA_HANG", "02_Bao_Gia", "01_So_Sanh_Gia", $"{year}", newFileName).Replace("\\", "/");
        var newUrl = Path.Combine(newPublicUrl).Replace("\\", "/");

        var placeholders = new Dictionary<string, (string Value, bool IsImage)>
        {
            // The only placeholder is todayDate, set to the two-digit day of the workflow's
            // CreatedAt rather than of today.
            ["todayDate"] = (workflow.CreatedAt.ToString("dd"), false),
        };

        var newDoc = await _storage.DownloadAsync(templateDocMetadata.Url);
        var memoryStream = await FileHandling.ToMemoryStreamAsync(newDoc);
        _logger.LogInformation("Generated new document {DocumentId} at {Url}", newDoc.Length, newUrl);

        //  tạo và lưu file từ biểu mẫu
        // Replace the placeholders in the Word document
        WordBookmarkReplacer.ReplacePlaceholders(memoryStream, placeholders);

        // The stream that the replacer edited in place is what gets uploaded. An empty returned
        // URL is treated as a failed upload.
        var savedPublicUrl = await _storage.UploadAsync(memoryStream, newPublicUrl);
        if (string.IsNullOrEmpty(savedPublicUrl))
        {
            throw new InvalidOperationException("Tải file lên thất bại. Server bị quá tải.");
        }
        //  4. Lưu thông tin Document mới vào DB
        var newDocumentModel = new Document
        {
            Name = newFileName,
            PublicUrl = savedPublicUrl,
            Url = newUrl,
            TemplateKey = null,
            Description = $@"Phiếu so sánh của " + sender.GetDisplayName(),
            FileExtension = ".docx",
            SizeInBytes = newDoc.Length,
            Status = DocumentStatusEnum.Approved,
            Version = "1.0",
            Tag = templateDocMetadata.Tag,
            Category = DocumentCategoryEnum.Proposal,
            Location = Location,
        };

        // The association references the new Document object, so one save inserts both and fills
        // in the document's key.
        var newAssoc = new DocumentAssociation
        {
            Document = newDocumentModel,
            EntityType = TemplateKey,
            EntityId = workflow.Id
        };

        // 6. Update state & save
        // Update trạng thái
        workflow.IsDocumentGenerated = true;
        // Marking the workflow Modified makes the save write all its columns, including
        // IsDocumentGenerated and any status the caller set.
        _context.Entry(workflow).State = EntityState.Modified;
        _context.Documents.Add(newDocumentModel);
        _context.DocumentAssociations.Add(newAssoc);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Lists the workflows sent by the given employee, with their vendors only; nodes and
    /// participants are not loaded. An unknown id yields an empty list.
    /// </summary>
    public async Task<List<VendorProposalWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId)
    {
        var workflows = await _context.VendorProposalWorkflows
            .Where(w => w.SenderId == employeeId)
            .Include(w => w.Vendors)
            .ToListAsync();

        return _mapper.Map<List<VendorProposalWorkflowDTO>>(workflows);
    }

    /// <summary>
    /// Loads one workflow with vendors, project, sender and nodes, then each node's participants
    /// and the documents linked to the workflow. Throws KeyNotFoundException when the id is absent.
    /// </summary>
    public override async Task<VendorProposalWorkflowDTO> GetByIdAsync(int id)
    {
        var workflow = _context.VendorProposalWorkflows
                .Include(w => w.Vendors)
                .Include(w => w.CompanyProject)
                .Include(w => w.Sender)
                .Include(w => w.VendorProposalNodes) // << load node
                .FirstOrDefault(w => w.Id == id)
                    ?? throw new KeyNotFoundException("Không tìm thấy quy trình.");

        // Runs one participants query per node, filtered by node type as in
        // GetNodesByWorkflowIdAsync.
        foreach (var node in workflow.VendorProposalNodes)
        {
            node.WorkflowNodeParticipants = await _context.WorkflowNodeParticipants
                .Where(p => p.WorkflowNodeId == node.Id && p.WorkflowNodeType == "VendorProposal")
                .Include(p => p.Employee)
                .ToListAsync();
        }

        // Lấy DocumentAssociations
        workflow.DocumentAssociations = await _context.DocumentAssociations
            .Where(da => da.EntityId == workflow.Id && da.EntityType == "VendorProposal")
            .Include(da => da.Document)
            .Select(da => da.Document)
            .ToListAsync();

        // Before mapping, DocumentAssociations holds the Document entities themselves. They are
        // reached through associations whose EntityType is "VendorProposal", the key that
        // GenerateVendorProposalDocumentAsync writes.
        return _mapper.Map<VendorProposalWorkflowDTO>(workflow);
    }



}
