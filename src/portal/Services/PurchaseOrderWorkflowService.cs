/*
 * Runs purchase-order approval workflows in three stages: creation, reading back, and producing
 * the signed final document. CreateAsync saves the order inside a transaction and hands it to
 * GenerateNodesAsync, which adds nine ordered approval nodes with one participant each and queues
 * a creation event for the sender. The participant rows carry a WorkflowNodeType string of
 * "PurchaseOrder." plus the step name, and the read and finalize methods match on it.
 * FinalizeIfCompleteAsync needs an approved row for every signing step, recomputes totals, and
 * calls GeneratePurchaseOrderFinalDocument. That method fills a Word template, adds item rows and
 * signatures, uploads the result and records it as a Document linked back to the workflow.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Helpers;
using portal.Models;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Hangfire;

namespace portal.Services
{
  /// <summary>
  /// Adds purchase-order behaviour on top of the generic workflow base, whose _context, _mapper,
  /// _logger and _dbSet every method here uses. It overrides creation, listing and single-item
  /// reads, and adds node generation, node lookup and final document generation.
  /// </summary>
  public class PurchaseOrderWorkflowService : BaseWorkflowService<PurchaseOrderWorkflow, PurchaseOrderWorkflowDTO, PurchaseOrderWorkflowCreateDTO, PurchaseOrderWorkflowUpdateDTO, PurchaseOrderNode, PurchaseOrderFilterDTO>, IPurchaseOrderWorkflowService
  {
    /// <summary>
    /// Storage backend used for three jobs: downloading the PO.docx template, downloading each
    /// signer's signature image, and uploading the finished document.
    /// </summary>
    private readonly IFileStorageService _storage;
    private readonly DocumentOptions _docOpts;
    private readonly string _basePath;
    private readonly ICurrentUserContext _currentUser;

    /// <summary>
    /// The same user context goes to the base class and is also kept in _currentUser, so this class
    /// and the base share one instance.
    /// </summary>
    public PurchaseOrderWorkflowService(ApplicationDbContext context, IMapper mapper, ILogger<PurchaseOrderWorkflowService> logger, Microsoft.Extensions.Options.IOptions<DocumentOptions> docOpts, IFileStorageService storage, ICurrentUserContext userContext)
          : base(context, mapper, logger, userContext)
    {
      _docOpts = docOpts.Value;
      _storage = storage;
      _basePath = AppDomain.CurrentDomain.BaseDirectory;
      _currentUser = userContext;
    }

    public async Task<List<PurchaseOrderNodeDTO>> GenerateNodesAsync(PurchaseOrderWorkflowCreateDTO dto, PurchaseOrderWorkflow workflow)
    {
      // Fetch Sender from SenderId to get MainId
      var senderEmployee = await _context.Employees
              .Include(e => e.Supervisor)
              .Include(e => e.DeputySupervisor)
              .FirstOrDefaultAsync(e => e.Id == workflow.SenderId) ?? throw new InvalidOperationException("Không tìm thấy nhân viên gửi trong hệ thống.");
      // The description is set on the tracked workflow entity, so it is written by the
      // SaveChangesAsync calls later in this method.
      workflow.Description = $"Đơn đặt hàng của nhân viên {senderEmployee.GetDisplayName()}";

      // Define steps order and their configuration
      var steps = new List<(string Title, PurchaseOrderStepType StepType, GeneralWorkflowStatusType Status, List<WorkflowNodeParticipant> Participants)>
        {
            ("Tạo đơn đặt hàng (PO)", PurchaseOrderStepType.CreateForm, GeneralWorkflowStatusType.Approved, new List<WorkflowNodeParticipant>()),
            ("Trưởng phòng mua hàng ký", PurchaseOrderStepType.PurchasingManagerApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Chỉ huy trưởng ký", PurchaseOrderStepType.SiteManagerApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Trưởng phòng đấu thầu ký", PurchaseOrderStepType.BiddingManagerApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Giám đốc kinh doanh ký", PurchaseOrderStepType.SalesDirectorApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Kế toán ký", PurchaseOrderStepType.AccountantApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Kế toán trưởng ký", PurchaseOrderStepType.ChiefOfAccountantApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Phó tổng Giám đốc ký", PurchaseOrderStepType.DeputyCEOApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
            ("Tổng Giám đốc ký", PurchaseOrderStepType.ExecutiveApprove, GeneralWorkflowStatusType.Pending, new List<WorkflowNodeParticipant>()),
        };

      // Generate nodes sequentially
      var nodes = new List<PurchaseOrderNode>();
      // Builds one node per step in list order, so node index i always matches step i. The
      // participant array below depends on that order. MainId uses the index and the local date:
      // the first node gets "PO-B0-" and the last "PO-B8-", each followed by the date as
      // dd.MM.yyyy. MainId is therefore unique only within one workflow.
      for (int i = 0; i < steps.Count; i++)
      {
        var step = steps[i];
        // Only the CreateForm step starts as Approved, because the sender's own step counts as
        // done when the order is created. The eight signing steps start as Pending.
        var node = new PurchaseOrderNode
        {
          WorkflowId = workflow.Id,
          StepType = step.StepType,
          MainId = $"PO-B{i}-{DateTime.Now:dd.MM.yyyy}",
          Name = step.Title,
          Status = step.Status,
          WorkflowNodeParticipants = step.Participants,
          Description = step.Title // Default description
        };
        nodes.Add(node);
      }

      // Save nodes
      _context.PurchaseOrderNodes.AddRange(nodes);
      // This save must run before participants are built, because it gives every node the database
      // Id that each participant stores as WorkflowNodeId.
      await _context.SaveChangesAsync();
      _logger.LogInformation("Created first PO node with ID: {id}", nodes[0].Id);

      // Fetch employees once
      var purchasingManager = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 20) ?? throw new InvalidOperationException("Không tìm thấy Trưởng ban mua hàng");
      var siteManager = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 45) ?? throw new InvalidOperationException("Không tìm thấy Chỉ huy trưởng");
      var biddingManager = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 28) ?? throw new InvalidOperationException("Không tìm thấy Trưởng phòng đấu thầu");
      var salesDirector = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 2) ?? throw new InvalidOperationException("Không tìm thấy Giám đốc kinh doanh");
      var accountant = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 90) ?? throw new InvalidOperationException("Không tìm thấy Kế toán");
      var chiefOfAccountant = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 5) ?? throw new InvalidOperationException("Không tìm thấy Kế toán trưởng");
      var deputyCeo = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 25) ?? throw new InvalidOperationException("Không tìm thấy Phó tổng giám đốc");
      var executive = await _context.Employees.FirstOrDefaultAsync(e => e.Id == 11) ?? throw new InvalidOperationException("Không tìm thấy Tổng giám đốc");
      // Tuple fields, in order: employee MainId, node Id, step type, order, approval date,
      // approval start date, approval deadline, and a nested tuple holding approval status and TAT
      // in its second and third slots. Row i must pair with nodes[i]; the link loop below depends
      // on this. The creator row is already Approved with zero TAT and all three dates set to now.
      // Only the first signer gets a start date, so that step is the only one running at creation.
      var participants = new[]
      {
            (senderEmployee.MainId, nodes[0].Id, PurchaseOrderStepType.CreateForm, 0, (DateTime?)DateTime.UtcNow, (DateTime?)DateTime.UtcNow, (DateTime?)DateTime.UtcNow, ((bool?) true, ApprovalStatusType.Approved, (TimeSpan?)TimeSpan.Zero)),
            (purchasingManager.MainId, nodes[1].Id, PurchaseOrderStepType.PurchasingManagerApprove, 0, (DateTime?)null, (DateTime?)DateTime.UtcNow, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (siteManager.MainId, nodes[2].Id, PurchaseOrderStepType.SiteManagerApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (biddingManager.MainId, nodes[3].Id, PurchaseOrderStepType.BiddingManagerApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (salesDirector.MainId, nodes[4].Id, PurchaseOrderStepType.SalesDirectorApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (accountant.MainId, nodes[5].Id, PurchaseOrderStepType.AccountantApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (chiefOfAccountant.MainId, nodes[6].Id, PurchaseOrderStepType.ChiefOfAccountantApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (deputyCeo.MainId, nodes[7].Id, PurchaseOrderStepType.DeputyCEOApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
            (executive.MainId, nodes[8].Id, PurchaseOrderStepType.ExecutiveApprove, 0, (DateTime?)null, (DateTime?)null, (DateTime?)null, ((bool?)null, ApprovalStatusType.Pending, (TimeSpan?)null)),
        };

      var nodeParticipants = new List<WorkflowNodeParticipant>();

      // Build participants and link them to nodes
      foreach (var participant in participants)
      {
        // Resolves each participant back to an employee by MainId. If no employee has that MainId,
        // EmployeeId becomes 0 rather than an error. The query is synchronous, unlike the other
        // lookups in this method.
        var employee = _context.Employees.FirstOrDefault(e => e.MainId == participant.Item1);
        var nodeParticipant = new WorkflowNodeParticipant
        {
          EmployeeId = employee?.Id ?? 0,
          Order = participant.Item4,
          ApprovalDate = participant.Item5,
          ApprovalStartDate = participant.Item6,
          ApprovalDeadline = participant.Item7,
          ApprovalStatus = participant.Item8.Item2,
          TAT = participant.Item8.Item3,
          WorkflowNodeType = "PurchaseOrder." + participant.Item3.ToString(),
          WorkflowNodeId = participant.Item2,
          WorkflowId = workflow.Id,
        };

        nodeParticipants.Add(nodeParticipant);
        _logger.LogInformation("NodeID: {NodeId}, StepType: {StepType}, Order: {Order}, EmployeeMainId: {EmployeeId}",
                participant.Item2, participant.Item3, participant.Item4, participant.Item1);
      }

      // Save all participants
      _context.WorkflowNodeParticipants.AddRange(nodeParticipants);

      // Link participants to nodes
      for (int i = 0; i < nodes.Count; i++)
      {
        // Replaces each node's empty step list with its single participant, pairing by index. This
        // is correct only while the participants array lists steps in the same order as the steps
        // list.
        nodes[i].WorkflowNodeParticipants = new List<WorkflowNodeParticipant> { nodeParticipants[i] };
      }

      // Update the workflow's ParticipantIds (EmployeeId)
      workflow.ParticipantIds = nodeParticipants.Select(p => p.EmployeeId).Distinct().ToList();

      // Create events for the sender
      var allParticipantIds = new List<int>
        {
            senderEmployee.Id,
        };
      // The notify list holds only the sender, so exactly one creation event is built. Distinct
      // only matters if more Ids are added to the list above.
      var participantIds = allParticipantIds.Distinct().ToList();
      _logger.LogInformation("Employee IDs to notify: {Ids}", string.Join(", ", participantIds));

      var events = new List<CreateEvent>();
      participantIds.ForEach(id =>
      {
        events.Add(new CreateEvent
        {
          WorkflowId = workflow.MainId.ToString(),
          WorkflowType = "purchaseorder.workflow.created",
          EmployeeId = id,
          ApproverName = senderEmployee.GetDisplayName(),
          TriggeredBy = senderEmployee.GetDisplayName(),
          CreatedAt = DateTime.UtcNow,
          Status = "CREATED",
          EmployeeName = senderEmployee.GetDisplayName(),
          AssigneeDetails = "",
        });
      });

      // Publish creation events
      foreach (var @event in events)
      {
        _logger.LogInformation("Publishing PO creation event for employee {EmployeeId}: {@Event}", @event.EmployeeId, @event);
        // Hangfire serializes the event and runs WorkflowEventHandler.HandleCreation on a worker.
        // The job is enqueued before the SaveChangesAsync below and before CreateAsync commits its
        // transaction.
        BackgroundJob.Enqueue<WorkflowEventHandler>(handler => handler.HandleCreation(@event));
      }

      // Writes the participant rows, the node-to-participant links and the workflow's Description
      // and ParticipantIds. Nothing is committed until the caller's transaction commits.
      await _context.SaveChangesAsync();

      // Return DTOs
      return _mapper.Map<List<PurchaseOrderNodeDTO>>(nodes);
    }

    /// <summary>
    /// Returns all nodes of a workflow, each with its participants attached. Employee navigations
    /// are not loaded here, unlike GetByIdAsync.
    /// </summary>
    public async Task<IEnumerable<PurchaseOrderNodeDTO>> GetNodesByWorkflowIdAsync(int workflowId)
    {
      var nodes = await _context.PurchaseOrderNodes
          .Where(n => n.WorkflowId == workflowId)
          .ToListAsync();

      var nodeIds = nodes.Select(n => n.Id).ToList();

      // Get all relevant participants in a single query
      var participants = await _context.WorkflowNodeParticipants
        .Where(p => p.WorkflowNodeType != null && p.WorkflowNodeType.StartsWith("PurchaseOrder"))
        .ToListAsync();

      foreach (var node in nodes)
      {
        node.WorkflowNodeParticipants = participants
            .Where(p => p.WorkflowNodeId == node.Id)
            .ToList();
      }

      var result = _mapper.Map<IEnumerable<PurchaseOrderNodeDTO>>(nodes);

      // Logs the participant count of the first mapped node, or 0 when the workflow has no nodes.
      _logger.LogInformation("First PO node has {ParticipantCount} participants.",
          result.FirstOrDefault()?.WorkflowNodeParticipants.Count() ?? 0);

      return result;
    }

    /// <summary>
    /// Returns true once the final document is generated and saved. When the workflow is incomplete
    /// it throws instead of returning false: the workflow, the sender, each signing step's approved
    /// participant, and each signer must all exist. Every step is looked up by its
    /// "PurchaseOrder.&lt;Step&gt;" type with Approved status. When a step has several approved
    /// rows, the one with the highest Id wins, which is the latest row.
    /// </summary>
    public async Task<bool> FinalizeIfCompleteAsync(int workflowId)
    {
      // Fetch workflow
      var workflow = await _context.PurchaseOrderWorkflows
          .Include(wf => wf.PurchaseOrderNodes)
          .Include(wf => wf.Vendor)
          .Include(wf => wf.Sender)
          .Include(wf => wf.Lines)
          .FirstOrDefaultAsync(wf => wf.Id == workflowId)
          ?? throw new KeyNotFoundException($"Không tìm thấy đơn đặt hàng với id: {workflowId}. Có thể đã bị xóa khỏi hệ thống.");

      // Get all nodes of the workflow
      var nodes = await _context.PurchaseOrderNodes
          .Where(n => n.WorkflowId == workflowId)
          .ToListAsync();

      // Loads the sender with Signature and CompanyInfo, because the document needs the sender's
      // signature image and the sender's display name.
      var employee = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == workflow.SenderId)
          ?? throw new InvalidOperationException($"Không tìm thấy người gửi với ID {workflow.SenderId}.");

      // Find NodeID 1's participant and comment
      var purchasingManagerParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.PurchasingManagerApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
          ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");

      // The purchasing manager and site manager are loaded through the approved participant's
      // EmployeeId, so whoever actually approved signs the document.
      var purchasingManager = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == purchasingManagerParticipant.EmployeeId)
          ?? throw new InvalidOperationException($"Không tìm thấy người duyệt với ID {purchasingManagerParticipant.EmployeeId}.");

      // Comments come from the node with the matching StepType. A missing node or a null comment
      // gives an empty string, so the placeholder is blanked rather than left as it is.
      string purchasingManagerComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.PurchasingManagerApprove)?.Comment ?? "";

      // Find NodeID 2's participant and comment
      var siteManagerParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.SiteManagerApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
          ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");

      var siteManager = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == siteManagerParticipant.EmployeeId)
          ?? throw new InvalidOperationException($"Không tìm thấy người duyệt với ID {siteManagerParticipant.EmployeeId}.");

      string siteManagerComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.SiteManagerApprove)?.Comment ?? "";

      // Find NodeID 6's participant and comment
      var chiefOfAccountantParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.ChiefOfAccountantApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
          ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
      // From here on, the signer employees are loaded by fixed Ids (5, 11, 28, 2, 90, 25), the
      // same Ids GenerateNodesAsync used. The approved participant row found for each of these
      // steps supplies only its ApprovalDate.
      const int ChiefOfAccountantMainId = 5;
      var chiefOfAccountant = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == ChiefOfAccountantMainId)
          ?? throw new InvalidOperationException("Không tìm thấy kế toán trưởng được chỉ định trong hệ thống.");
      string chiefOfAccountantComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.ChiefOfAccountantApprove)?.Comment ?? "";

      // Find NodeID 9's participant and comment
      var executiveParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.ExecutiveApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
          ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý");

      var executive = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == 11)
          ?? throw new InvalidOperationException("Không tìm thấy tổng giám đốc được chỉ định trong hệ thống.");
      string executiveComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.ExecutiveApprove)?.Comment ?? "";

      // Find NodeID 3's participant and comment
      var biddingManager = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == 28)
                  ?? throw new InvalidOperationException("Chưa cấu hình ID cho Bidding Manager (BIDDING_MANAGER_ID).");
      var biddingManagerParticipant = _context.Set<WorkflowNodeParticipant>()
        .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.BiddingManagerApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
        .OrderByDescending(p => p.Id)
        .FirstOrDefault()
               ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
      string biddingManagerComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.BiddingManagerApprove)?.Comment ?? "";

      // Find NodeID 4's participant and comment
      var salesDirector = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == 2)
                  ?? throw new InvalidOperationException("Chưa cấu hình ID cho Sales Director (SALES_DIRECTOR_ID).");
      var salesDirectorParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.SalesDirectorApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
                 ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
      string salesDirectorComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.SalesDirectorApprove)?.Comment ?? "";

      // Find NodeID 5's participant and comment
      var accountant = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == 90)
                  ?? throw new InvalidOperationException("Chưa cấu hình ID cho Accountant (ACCOUNTANT_ID).");
      var accountantParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.AccountantApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
                 ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
      string accountantComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.AccountantApprove)?.Comment ?? "";

      // Find NodeID 7's participant and comment
      var deputyCeo = await _context.Employees
          .Include(e => e.Signature)
          .Include(e => e.CompanyInfo)
          .FirstOrDefaultAsync(e => e.Id == 25)
                  ?? throw new InvalidOperationException("Chưa cấu hình ID cho Deputy CEO (DEPUTY_CEO_ID).");
      var deputyCeoParticipant = _context.Set<WorkflowNodeParticipant>()
          .Where(p => p.WorkflowId == workflowId && p.WorkflowNodeType == "PurchaseOrder.DeputyCEOApprove" && p.ApprovalStatus == ApprovalStatusType.Approved)
          .OrderByDescending(p => p.Id)
          .FirstOrDefault()
                 ?? throw new InvalidOperationException("Quy trình chưa được phê duyệt hoàn tất, không thể lấy bản vật lý.");
      string deputyCeoComment = nodes.FirstOrDefault(n => n.StepType == PurchaseOrderStepType.DeputyCEOApprove)?.Comment ?? "";

      // Recomputes line amounts and the total before the document is built, so totalAmount in the
      // document matches quantity times unit price on the current lines. The save persists the
      // recomputed values.
      RecalculateTotals(workflow);

      await _context.SaveChangesAsync();

      // Generate final document
      var success = await GeneratePurchaseOrderFinalDocument(
        employee: employee,
        purchasingManager: purchasingManager,
        siteManager: siteManager,
        biddingManager: biddingManager,
        salesDirector: salesDirector,
        accountant: accountant,
        chiefOfAccountant: chiefOfAccountant,
        deputyCeo: deputyCeo,
        executive: executive,
        purchasingManagerApprovalDate: purchasingManagerParticipant.ApprovalDate,
        siteManagerApprovalDate: siteManagerParticipant?.ApprovalDate,
        biddingManagerApprovalDate: biddingManagerParticipant?.ApprovalDate,
        salesDirectorApprovalDate: salesDirectorParticipant?.ApprovalDate,
        accountantApprovalDate: accountantParticipant?.ApprovalDate,
        chiefOfAccountantApprovalDate: chiefOfAccountantParticipant?.ApprovalDate,
        deputyCeoApprovalDate: deputyCeoParticipant?.ApprovalDate,
        executiveApprovalDate: executiveParticipant.ApprovalDate,
        purchasingManagerComment: purchasingManagerComment,
        siteManagerComment: siteManagerComment,
        biddingManagerComment: biddingManagerComment,
        salesDirectorComment: salesDirectorComment,
        accountantComment: accountantComment,
        chiefOfAccountantComment: chiefOfAccountantComment,
        deputyCeoComment: deputyCeoComment,
        executiveComment: executiveComment,
        workflow: workflow
      );

      return success;
    }

    /// <summary>
    /// Runs everything in one database transaction. If any step fails, including node generation,
    /// the rollback removes the workflow, its nodes and its participants together. The first save
    /// is needed because PoNumber, MainId and Name are all derived from the generated Id.
    /// </summary>
    public override async Task<PurchaseOrderWorkflowDTO> CreateAsync(PurchaseOrderWorkflowCreateDTO dto)
    {
      using var transaction = await _context.Database.BeginTransactionAsync();

      try
      {
        // Step 1: Create base entity
        var entity = _mapper.Map<PurchaseOrderWorkflow>(dto);
        _logger.LogInformation("Creating PurchaseOrderWorkflow with senderId: {SenderId}", entity.SenderId);

        // Step 2: Calculate initial totals
        RecalculateTotals(entity);

        // Step 3: Add initial entity to DbContext
        _context.PurchaseOrderWorkflows.Add(entity);
        await _context.SaveChangesAsync(); // Assigns Id

        // Step 4: Set Name and MainId based on assigned Id
        var now = DateTime.Now;

        // Số PO: yyyyMMdd/TG-Id
        if (string.IsNullOrWhiteSpace(entity.PoNumber))
        {
          // A client-supplied PoNumber is kept. Otherwise it is the local date as yyyyMMdd, then
          // "/TG-", then the Id padded to at least five digits. For example, Id 42 ends in
          // "/TG-00042", while Id 123456 keeps all six digits.
          entity.PoNumber = $"{now:yyyyMMdd}/TG-{entity.Id:D5}";
        }

        // With Id 42, MainId becomes "<year>/42/PO" and Name embeds 42 and the same year.
        entity.MainId = $"{now:yyyy}/{entity.Id}/PO";
        entity.Name = $"Đơn đặt hàng số {entity.Id}, năm {now:yyyy}";

        // Step 5: Create initial nodes
        var nodes = await GenerateNodesAsync(dto, entity);

        await _context.SaveChangesAsync(); // Persist Name and MainId
        // The commit comes after the second save, so the derived Name, MainId and PoNumber become
        // visible together with the nodes and participants.
        await transaction.CommitAsync();

        // Step 6: Return mapped DTO
        var result = _mapper.Map<PurchaseOrderWorkflowDTO>(entity);
        // The nodes are already DTOs here, so this maps DTO to DTO to fill the result's node list.
        result.PurchaseOrderNodes = _mapper.Map<List<PurchaseOrderNodeDTO>>(nodes);

        return result;
      }
      catch
      {
        await transaction.RollbackAsync();
        throw;
      }
    }

    /// <summary>
    /// Lists every workflow with nodes, sender, vendor and lines. Participants and documents are
    /// not loaded, so DTO fields that depend on them stay unfilled here.
    /// </summary>
    public override async Task<IEnumerable<PurchaseOrderWorkflowDTO>> GetAllAsync()
    {
      var entities = await _dbSet
          .Include(wf => wf.PurchaseOrderNodes)
          .Include(wf => wf.Sender)
          .Include(wf => wf.Vendor)
          .Include(wf => wf.Lines)
          .ToListAsync();

      return _mapper.Map<IEnumerable<PurchaseOrderWorkflowDTO>>(entities);
    }

    /// <summary>
    /// Filters on SenderId only, so it returns the orders this employee created, not orders the
    /// employee is asked to approve.
    /// </summary>
    public async Task<List<PurchaseOrderWorkflowDTO>> GetAllByEmployeeIdAsync(int employeeId)
    {
      var entities = await _context.PurchaseOrderWorkflows
          .Where(wf => wf.SenderId == employeeId)
          .Include(wf => wf.Sender)
           .Include(wf => wf.PurchaseOrderNodes)
          .Include(wf => wf.Vendor)
          .Include(wf => wf.Lines)
          .ToListAsync();

      return _mapper.Map<List<PurchaseOrderWorkflowDTO>>(entities);
    }

    public override async Task<PurchaseOrderWorkflowDTO> GetByIdAsync(int id)
    {
      var workflow = await _context.PurchaseOrderWorkflows
          .Include(wf => wf.PurchaseOrderNodes)
          .Include(wf => wf.Vendor)
          .Include(wf => wf.Lines)
          .Include(wf => wf.Sender)
          .FirstOrDefaultAsync(wf => wf.Id == id)
          ?? throw new KeyNotFoundException($"Không tìm thấy đơn đặt hàng với id: {id}.");

      // Unlike GetNodesByWorkflowIdAsync, this query is limited to this workflow's node Ids and
      // also includes each participant's Employee.
      var nodeIds = workflow.PurchaseOrderNodes.Select(n => n.Id).ToList();
      var participants = await _context.WorkflowNodeParticipants
        .Where(p => nodeIds.Contains(p.WorkflowNodeId) &&
                    p.WorkflowNodeType != null &&
                    p.WorkflowNodeType.StartsWith("PurchaseOrder"))
        .Include(p => p.Employee)
        .ToListAsync();

      foreach (var node in workflow.PurchaseOrderNodes)
      {
        node.WorkflowNodeParticipants = participants
            .Where(p => p.WorkflowNodeId == node.Id)
            .ToList();
      }

      // Final documents are found by EntityType "PurchaseOrder" and the workflow Id. These are the
      // same values GeneratePurchaseOrderFinalDocument writes into its DocumentAssociation.
      workflow.DocumentAssociations = await _context.DocumentAssociations
          .Where(da => da.EntityId == workflow.Id && da.EntityType == "PurchaseOrder")
          .Include(da => da.Document)
              .Select(da => da.Document)
          .ToListAsync();

      // Map to DTO
      var dto = _mapper.Map<PurchaseOrderWorkflowDTO>(workflow);
      // Joins last, middle and first names with single spaces. A null MiddleName adds nothing
      // between the two spaces, so last name "A" and first name "B" give "A  B".
      dto.SenderName = workflow.Sender.LastName + ' ' + workflow.Sender.MiddleName + ' ' + workflow.Sender.FirstName;
      dto.SenderMainId = workflow.Sender.MainId;
      return dto;
    }

    /// <summary>
    /// Builds the signed PO. It fetches the template and nine signatures, fills the text
    /// placeholders, adds line rows, inserts the signature images at bookmarks, uploads the file
    /// and saves Document and DocumentAssociation rows. A missing template, a missing signature
    /// record or an empty upload URL throws. A missing signature bookmark only logs a warning.
    /// </summary>
    public async Task<bool> GeneratePurchaseOrderFinalDocument(
      Employee employee,
      Employee purchasingManager,
      Employee siteManager,
      Employee biddingManager,
      Employee salesDirector,
      Employee accountant,
      Employee chiefOfAccountant,
      Employee deputyCeo,
      Employee executive,
      DateTime? purchasingManagerApprovalDate,
      DateTime? siteManagerApprovalDate,
      DateTime? biddingManagerApprovalDate,
      DateTime? salesDirectorApprovalDate,
      DateTime? accountantApprovalDate,
      DateTime? chiefOfAccountantApprovalDate,
      DateTime? deputyCeoApprovalDate,
      DateTime? executiveApprovalDate,
      string purchasingManagerComment,
      string siteManagerComment,
      string biddingManagerComment,
      string salesDirectorComment,
      string accountantComment,
      string chiefOfAccountantComment,
      string deputyCeoComment,
      string executiveComment,
      PurchaseOrderWorkflow workflow
    )
    {
      // Becomes the association EntityType, which GetByIdAsync filters on to find this document
      // again.
      const string templateKeyMain = "PurchaseOrder";
      _logger.LogInformation("Generating final document for PO workflow {WorkflowId} with template PO.docx",
        workflow.Id);

      // Get main template metadata & download
      var mainTemplateMetadata = await _context.Documents.FirstOrDefaultAsync(d => d.Name == "PO.docx")
        ?? throw new InvalidOperationException("Không tìm thấy file template PO.docx.");

      var today = DateTime.UtcNow;

      // The template is located by the first Document named "PO.docx", and its Url is used as the
      // storage key.
      var mainTemplateStream = await _storage.DownloadAsync(mainTemplateMetadata.Url);

      // Signature paths
      var employeeSignaturePath = employee.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Employee {employee.Id} does not have a signature.");
      // Every one of the nine people must have a stored signature path. The first one without it
      // aborts the whole generation before any download starts.
      var purchasingManagerSignaturePath = purchasingManager.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {purchasingManager.MainId} không có chữ ký.");
      var siteManagerSignaturePath = siteManager.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {siteManager.MainId} không có chữ ký.");
      var biddingManagerSignaturePath = biddingManager.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {biddingManager.MainId} không có chữ ký.");
      var salesDirectorSignaturePath = salesDirector.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {salesDirector.MainId} không có chữ ký.");
      var accountantSignaturePath = accountant.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {accountant.MainId} không có chữ ký.");
      var chiefOfAccountantSignaturePath = chiefOfAccountant.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {chiefOfAccountant.MainId} không có chữ ký.");
      var deputyCeoSignaturePath = deputyCeo.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {deputyCeo.MainId} không có chữ ký.");
      var executiveSignaturePath = executive.Signature?.StoragePath
        ?? throw new InvalidOperationException($"Nhân viên {executive.MainId} không có chữ ký.");

      // Signature streams
      var employeeSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(employeeSignaturePath));
      var purchasingManagerSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(purchasingManagerSignaturePath));
      var siteManagerSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(siteManagerSignaturePath));
      var biddingManagerSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(biddingManagerSignaturePath));
      var salesDirectorSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(salesDirectorSignaturePath));
      var accountantSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(accountantSignaturePath));
      var chiefOfAccountantSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(chiefOfAccountantSignaturePath));
      var deputyCeoSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(deputyCeoSignaturePath));
      var executiveSignature = await FileHandling.ToMemoryStreamAsync(await _storage.DownloadSignatureAsync(executiveSignaturePath));

      // The PNG header check is only logged; its result does not stop generation.
      bool isPng = FileHandling.IsPngHeader(employeeSignature);
      _logger.LogInformation("Employee signature is valid PNG: {IsValid}", isPng);

      // Used both as a segment of the file name and as the Location field on the saved Document.
      const string Location = "Don_Dat_Hang";
      var currentYear = today.Year;

      // Prepare placeholders (map EN keys used in template to workflow values)
      var placeholders = new Dictionary<string, (string Value, bool IsCurrency, int FontSize)>
    {
      // Header
      ["poNumber"]     = (workflow.PoNumber ?? "", false, 14),
      ["poDate"]       = (workflow.PoDate.ToString("dd/MM/yyyy"), false, 14),
      ["createdDate"]  = (today.ToString("dd/MM/yyyy"), false, 14),
      ["subject"]      = (workflow.Subject ?? "", true, 14),
      ["projectName1"] = (workflow.ProjectName ?? "", true, 14),
      ["projectName2"] = (workflow.ProjectName ?? "", true, 14),

      // Vendor / Supplier
      ["vendorName"]           = (workflow.Vendor?.Name ?? "", false, 14),
      ["vendorContactName"]    = ("", false, 14),
      ["vendorAddress"]        = (workflow.Vendor?.Address ?? "", false, 14),
      ["vendorPhone"]          = (workflow.Vendor?.Phone ?? "", false, 14),
      ["vendorTax"]            = (workflow.Vendor?.TaxCode ?? "", false, 14),
      ["vendorEmail"]          = (workflow.Vendor?.Email ?? "", false, 14),
      ["vendorBankName"]       = (workflow.Vendor?.BankName ?? "", false, 14),
      ["vendorBankAccountNumber"]      = (workflow.Vendor?.BankAccountNumber ?? "", false, 14),
      ["vendorBankAccountHolder"]      = (workflow.Vendor?.BankAccountHolder ?? "", false, 14),

      // Amount summary
      ["totalAmount"]       = (workflow.TotalAmount.ToString("N0"), true, 14),
      ["amountInWords"]     = (workflow.AmountInWords ?? "", true, 14),

      // Payment info — checkbox flags
      ["paymentCash"]        = (BoolToCheckbox(workflow.PaymentMethod == PurchaseOrderPaymentMethodType.Cash), false, 14),
      ["paymentBank"]        = (BoolToCheckbox(workflow.PaymentMethod == PurchaseOrderPaymentMethodType.BankTransfer), false, 14),
      ["paymentImmediate"]   = (BoolToCheckbox(workflow.PaymentMethod == PurchaseOrderPaymentMethodType.PayImmediately), false, 14),
      ["paymentDeferred"]    = (BoolToCheckbox(workflow.PaymentMethod == PurchaseOrderPaymentMethodType.PayLater), false, 14),
      ["paymentOther"]       = (BoolToCheckbox(workflow.PaymentMethod == PurchaseOrderPaymentMethodType.Other), false, 14),
      ["paymentMethodOther"] = (workflow.PaymentMethodOther ?? "", false, 14),

      // Delivery info
      ["deliveryLocation"]     = (workflow.DeliveryLocation ?? "", false, 14),
      ["receiverName"]         = (workflow.ReceiverName ?? "", false, 14),
      ["receiverPosition"]     = (workflow.ReceiverPosition ?? "", false, 14),
      ["receiverPhone"]        = (workflow.ReceiverPhone ?? "", false, 14),
      ["deliveryNote"]         = (workflow.DeliveryNote ?? "", false, 14),

      // Warranty & notes
      ["warrantyMonths"]       = (workflow.WarrantyMonths > 0 ? workflow.WarrantyMonths + " tháng" : "", false, 14),
      ["warrantyNote"]         = (workflow.WarrantyNote ?? "", false, 14),
      ["generalNote"]          = (workflow.GeneralNote ?? "", false, 14),

      // Employee info
      ["employeeName"]         = (workflow.Sender!.GetDisplayName(), false, 14),
      ["employeePosition"]         = (workflow.Sender?.CompanyInfo?.Position ?? "", false, 14),
      ["employeeEmail"]         = (workflow.Sender?.CompanyInfo?.CompanyEmail ?? "", false, 14),

      // Purchasing Manager Signature
      ["purchasingManagerSignatureFullName"] = (purchasingManager.GetDisplayName(), false, 14),
       ["purchasingManagerSignatureDate"]     = (purchasingManagerApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["purchasingManagerSignatureComment"]  = (purchasingManagerComment, false, 14),

      // Site Manager Signature
      ["siteManagerSignatureFullName"] = (siteManager.GetDisplayName(), false, 14),
       ["siteManagerSignatureDate"]     = (siteManagerApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["siteManagerSignatureComment"]  = (siteManagerComment, false, 14),

      // Bidding Manager Signature
      ["biddingManagerSignatureFullName"] = (biddingManager.GetDisplayName(), false, 14),
       ["biddingManagerSignatureDate"]     = (biddingManagerApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["biddingManagerSignatureComment"]  = (biddingManagerComment, false, 14),

      // Sales Director Signature
      ["salesDirectorSignatureFullName"] = (salesDirector.GetDisplayName(), false, 14),
       ["salesDirectorSignatureDate"]     = (salesDirectorApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["salesDirectorSignatureComment"]  = (salesDirectorComment, false, 14),

      // Accountant Signature
      ["accountantSignatureFullName"] = (accountant.GetDisplayName(), false, 14),
       ["accountantSignatureDate"]     = (accountantApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["accountantSignatureComment"]  = (accountantComment, false, 14),

      // Chief Accountant Signature
      ["chiefOfAccountantSignatureFullName"] = (chiefOfAccountant.GetDisplayName(), false, 14),
       ["chiefOfAccountantSignatureDate"]     = (chiefOfAccountantApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["chiefOfAccountantSignatureComment"]  = (chiefOfAccountantComment, false, 14),

      // Deputy CEO Signature
      ["deputyCEOSignatureFullName"] = (deputyCeo.GetDisplayName(), false, 14),
       ["deputyCEOSignatureDate"]     = (deputyCeoApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["deputyCEOSignatureComment"]  = (deputyCeoComment, false, 14),

      // CEO Signature
      ["executiveSignatureFullName"] = (executive.GetDisplayName(), false, 14),
       ["executiveSignatureDate"]     = (executiveApprovalDate?.ToString("dd/MM/yyyy") ?? "", false, 14),
       ["executiveSignatureComment"]  = (executiveComment, false, 14)
      };

      // Replace text placeholders
      var docStream = (await FileHandling.ToMemoryStreamAsync(mainTemplateStream));
      // The copied stream is rewound because the replacer reads the template from the current
      // position.
      docStream.Position = 0;
      WordBookmarkReplacer.ReplacePlaceholders(docStream, placeholders);

      // Insert line items vào bảng tại bookmark poLinesRowTemplate
      docStream = InsertPurchaseOrderLinesIntoTableMain(docStream, workflow);

      // Insert signatures
      docStream = await TryInsertSignatureAsync(docStream, "employeeSignature", employeeSignature);
      // Each call receives the stream returned by the previous one and returns the stream to use
      // next. A bookmark that fails keeps the previous document, so the other signatures are still
      // placed.
      docStream = await TryInsertSignatureAsync(docStream, "purchasingManagerSignature", purchasingManagerSignature);
      docStream = await TryInsertSignatureAsync(docStream, "siteManagerSignature", siteManagerSignature);
      docStream = await TryInsertSignatureAsync(docStream, "biddingManagerSignature", biddingManagerSignature);
      docStream = await TryInsertSignatureAsync(docStream, "salesDirectorSignature", salesDirectorSignature);
      docStream = await TryInsertSignatureAsync(docStream, "accountantSignature", accountantSignature);
      docStream = await TryInsertSignatureAsync(docStream, "chiefOfAccountantSignature", chiefOfAccountantSignature);
      docStream = await TryInsertSignatureAsync(docStream, "deputyCEOSignature", deputyCeoSignature);
      docStream = await TryInsertSignatureAsync(docStream, "executiveSignature", executiveSignature);

      // Upload final file (có chữ ký)
      docStream.Position = 0;
      // The size is taken after the last insertion, so SizeInBytes describes the uploaded file.
      long mainSize = docStream.Length;

      // For workflow 42 and sender MainId "E7", the file name is
      // "42-<yyyy-MM-dd>-Don_Dat_Hang-E7-PO-v01.docx", using the UTC date.
      string mainBaseName = $"{workflow.Id}-{today:yyyy-MM-dd}-{Location}-{employee.MainId}";
      string mainFileName = $"{mainBaseName}-PO-v01.docx";

      string[] parts =
      [
        "2_THU_MUC_CHUNG",
        "2.1 GIOI THIEU",
        "2.1.4 QUY TRINH QUY DINH",
        "2.1.4.1 Quy Trinh",
        "1. Khoi Du an",
        "1. Quy trinh",
        "2. QT.02-K.DA-TKDA - Quy trình Mua hàng hóa Dịch vụ",
        currentYear.ToString()
      ];
      // Path.Combine uses backslashes on Windows, and replacing them makes the storage key use
      // forward slashes on every host. The last folder is the current UTC year.
      var mainPublicFolder = Path.Combine(parts).Replace("\\", "/"); // đường dẫn "public" tương đối (ổn định, độc lập vendor)
      var mainPublicPath = Path.Combine(mainPublicFolder, mainFileName).Replace("\\", "/");

      var mainPublicUrl = await _storage.UploadAsync(docStream, mainPublicPath);
      // The upload result becomes PublicUrl. An empty or null result is treated as a failed upload
      // and throws before any database row is added.
      if (string.IsNullOrEmpty(mainPublicUrl))
      {
        throw new InvalidOperationException("Tải file PO (có chữ ký) lên thất bại. Server bị quá tải.");
      }

      // Document metadata
       var mainDocumentMetadata = new portal.Models.Document
       {
         Name           = mainFileName,
         PublicUrl      = mainPublicUrl,
         Url            = mainPublicPath,   // storage key (no leading slash)
         TemplateKey    = null, // final doc
         Description    = $"Đơn đặt hàng của {employee.GetDisplayName()}",
         FileExtension  = ".docx",
         SizeInBytes    = mainSize,
         Status         = DocumentStatusEnum.Approved,
         Version        = "1.0",
         Tag            = mainTemplateMetadata.Tag,
         Category       = DocumentCategoryEnum.Proposal,
         Location       = Location
       };

      _logger.LogInformation("Created PO main document metadata for workflow {WorkflowId}", workflow.Id);

      // The association references the Document object, not its Id. On the save below, EF inserts
      // the document first and fills in the association's foreign key.
      var mainDocumentAssociation = new DocumentAssociation
      {
        Document    = mainDocumentMetadata,
        EntityType  = templateKeyMain,
        EntityId    = workflow.Id
      };

      // Update entities
      workflow.IsDocumentGenerated = true;
      // Marking the whole entry Modified makes the save write every scalar column of the workflow,
      // including IsDocumentGenerated.
      _context.Entry(workflow).State = EntityState.Modified;

      _context.Documents.Add(mainDocumentMetadata);
      _context.DocumentAssociations.Add(mainDocumentAssociation);

      await _context.SaveChangesAsync();
      return true;
    }

    // inserts multiple purchase order lines into the main document table at bookmark poLinesRowTemplate
    private MemoryStream InsertPurchaseOrderLinesIntoTableMain(MemoryStream docStream, PurchaseOrderWorkflow workflow)
    {
      // The work is done on a copy, so the caller's stream is left untouched. The early returns
      // below hand back that copy unchanged.
      var output = new MemoryStream();
      docStream.Position = 0;
      docStream.CopyTo(output);
      output.Position = 0;

      using (var wordDoc = WordprocessingDocument.Open(output, true))
      {
        var mainPart = wordDoc.MainDocumentPart;
        if (mainPart == null) return output;

        var document = mainPart.Document;
        var body = document.Body;
        if (body == null) return output;

        // tìm bookmark poLinesRowTemplate
        var templateBookmark = body.Descendants<BookmarkStart>()
            .FirstOrDefault(b => (string)b.Name! == "poLinesRowTemplate");

        if (templateBookmark == null)
        {
          _logger.LogWarning("Bookmark 'poLinesRowTemplate' not found in PO template document.");
          return output;
        }

        // Lấy hàng template
        var templateRow = templateBookmark.Ancestors<TableRow>().FirstOrDefault();
        if (templateRow == null) return output;

        var table = templateRow.Ancestors<Table>().FirstOrDefault();
        if (table == null) return output;

        // Sắp xếp dòng theo Id
        var lines = (workflow.Lines ?? [])
                    .OrderBy(l => l.Id)
                    .ToList();

        // insert từng dòng ngay sau template row, lưu row cuối cùng để chèn tiếp theo
        TableRow previousRow = templateRow;
        for (int i = 0; i < lines.Count; i++)
        {
          var line = lines[i];

          // Clone template row và thay placeholder
          var newRow = (TableRow)templateRow.CloneNode(true);

          // Thay placeholder trong hàng mới
          foreach (var textElem in newRow.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>())
          {
            string txt = textElem.Text;
            // The tokens are replaced as plain substrings inside each Text element. A token is
            // matched only when it sits whole within one Text element of the template row.
            // Quantity uses "0.##", so 3 gives "3" and 1.239 gives "1.24". Prices and amounts use
            // "N0".
            txt = txt.Replace("stt", (i + 1).ToString())
                      .Replace("itemDescription", line.Description ?? "")
                      .Replace("itemBrand", line.BrandOrOrigin ?? "")
                      .Replace("itemUnit", line.Unit ?? "")
                      .Replace("itemQty", line.Quantity.ToString("0.##"))
                      .Replace("itemUPrice", line.UnitPrice.ToString("N0"))
                      .Replace("itemAmount", line.Amount.ToString("N0"))
                      .Replace("itemNote", line.Note ?? "");
            textElem.Text = txt;
          }

          table.InsertAfter(newRow, previousRow);
          previousRow = newRow;
        }

        // Remove template row
        templateRow.Remove();

        // Saving before the document is disposed writes the edited part back into the output
        // stream that is returned.
        document.Save();
      }

      output.Position = 0;
      return output;
    }

    /// <summary>
    /// Swallows any insertion failure, such as a missing bookmark. It logs a warning and returns
    /// the input document rewound, so a failed signature never aborts generation.
    /// </summary>
    private async Task<MemoryStream> TryInsertSignatureAsync(MemoryStream docStream, string bookmarkName, MemoryStream signatureStream)
    {
      try
      {
        // Cần thiết để chắc chắn stream luôn ở đầu khi truyền đi
        if (signatureStream.CanSeek)
        {
          signatureStream.Position = 0;
        }

        return await WordImageInserter.InsertImageAtBookmarkAsync(docStream, bookmarkName, signatureStream);
      }
      catch (Exception ex)
      {
        _logger.LogWarning(ex, "Không chèn được chữ ký cho bookmark {BookmarkName}. Có thể bookmark không tồn tại.", bookmarkName);
        if (docStream.CanSeek)
        {
          docStream.Position = 0;
        }
        return docStream;
      }
    }

    /// <summary>
    /// Overwrites every line's Amount with Quantity times UnitPrice, then sets TotalAmount to their
    /// sum. For example, lines of 2.5 × 40000 and 1 × 15000 give 100000 and 15000, so the total is
    /// 115000. A null or empty line list gives a total of 0.
    /// </summary>
    private void RecalculateTotals(PurchaseOrderWorkflow workflow)
    {
      if (workflow.Lines == null || !workflow.Lines.Any())
      {
        workflow.TotalAmount = 0;
        return;
      }

      // recompute each line's Amount to be safe
      foreach (var line in workflow.Lines)
      {
        var qty = line.Quantity;
        var unitPrice = line.UnitPrice;
        line.Amount = qty * unitPrice;
      }

      // total = sum of lines
      var totalAmount = workflow.Lines.Sum(l => l.Amount);
      workflow.TotalAmount = totalAmount;
    }

    /// <summary>
    /// Maps each payment flag to a checked or unchecked box. Each flag compares PaymentMethod with
    /// one enum value, so at most one of the five boxes is checked. A value outside those five
    /// leaves all of them unchecked.
    /// </summary>
    internal static string BoolToCheckbox(bool condition)
    {
      return condition ? "☑" : "☐";
    }
  }
}
