/*
 * Builds the final approval Word document for a contract approval workflow and records it as an
 * approved document linked to that workflow. It derives a template key from the service's runtime
 * type name and loads the template and every required signature image from storage. It then fills
 * text placeholders, adds one table row per signer and places the final approver's signature at a
 * bookmark, passing a single in-memory stream through each step. The result is uploaded first, and
 * only then are the document, its association and the workflow's generated flag saved together.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Helpers;
using portal.Models;

namespace portal.Services;

public partial class ContractApprovalWorkflowService
{
    public async Task<bool> GenerateContractApprovalFinalDocument(
        Employee employee,
        List<ApproverSignatureInfo> signers,
        Employee finalApprover,
        ContractApprovalWorkflow workflow)
    {
        var fullTypeName = GetType().Name;
        // The type name is split on the given words and the first piece is kept, e.g.
        // "ContractApprovalWorkflowService" splits at "Workflow" into "ContractApproval", which is
        // both the template lookup key and the association's EntityType.
        var TemplateKey = fullTypeName.Split(new[] { "Node", "Service", "Workflow" }, StringSplitOptions.None)[0];
        _logger.LogError("Generating final document for workflow {WorkflowId} with template key {TemplateKey}", workflow.Id, TemplateKey);

        // Template metadata
        var templateDocMetadata = await _context.Documents
       .FirstOrDefaultAsync(d => d.TemplateKey == TemplateKey);
        // Read once so that the file name, the year folder and the approver sign date all use the
        // same moment.
        var today = DateTime.UtcNow;

        if (templateDocMetadata == null)
        {
            throw new InvalidOperationException("Không tìm thấy biểu mẫu tờ trình duyệt chung.");
        }

        // Load template
        using Stream templateDoc = await _storage.DownloadAsync(templateDocMetadata!.Url);

        // Load & convert signatures
        foreach (var signerinfo in signers)
        {
            // Every signer must have a stored signature; the first signer without one aborts
            // generation before anything is written.
            if (signerinfo.Employee.Signature?.StoragePath == null)
            {
                throw new InvalidOperationException($"Employee {signerinfo.Employee.Id} does not have a signature.");
            }
            // The downloaded signature is buffered onto the signer's own info object, which is
            // where the row inserter later reads it from.
            signerinfo.SignatureStream = await FileHandling.ToMemoryStreamAsync(
                await _storage.DownloadSignatureAsync(signerinfo.Employee.Signature.StoragePath));
        }

        if (finalApprover.Signature?.StoragePath == null)
        {
            throw new InvalidOperationException($"Approver {finalApprover.Id} does not have a signature.");
        }
        // The final approver's signature is kept separately because it goes to its own bookmark,
        // not to a table row.
        var finalApproverSignature = await FileHandling.ToMemoryStreamAsync(
            await _storage.DownloadSignatureAsync(finalApprover.Signature.StoragePath!));

        var Location = "To_Trinh";
        var year = today.Year;
        // Build output paths + new file name
        var newFileName = $"{workflow.Id}-{today:yyyy-MM-dd}-{Location}-TTC-{employee.MainId}-v01.docx";

        // For workflow 42 the file name becomes "42-<yyyy-MM-dd>-To_Trinh-TTC-<sender
        // MainId>-v01.docx", stored under the fixed folders, then Location, then the year.
        string[] pathSegments = {
                    "7_KHOI_NOI_CHINH_HANH_CHINH",
                    "01_HANH_CHINH",
                    "To_Trinh_Chung",
                    Location,
                    year.ToString(),
                    newFileName
                };


        // Path.Combine uses the OS separator, so backslashes are turned into forward slashes to
        // keep the remote path the same on every host.
        string newPublicUrl = Path.Combine(pathSegments).Replace("\\", "/");

        // Path.Combine with a single argument returns it unchanged, so this path has the same
        // value as newPublicUrl and is stored as the document's Url.
        string? newUrl = Path.Combine(newPublicUrl).Replace("\\", "/");


        // Build placeholder dictionary
        var placeholders = new Dictionary<string, (string value, bool isMarker)>
        {
            // Null text fields fall back to empty strings so that placeholders are cleared instead
            // of left in the output; only approverPosition is passed with the marker flag set.
            ["about"] = (workflow.About ?? "", false),
            ["approverComment"] = (workflow.Comment ?? "", false),
            ["employeeName"] = (employee.GetDisplayName(), false),
            ["employeePosition"] = (employee.CompanyInfo?.Position ?? "", false),
            ["project"] = (workflow.ProjectName, false),
            ["description"] = (workflow.Description, false),
            ["reason"] = (workflow.Reason, false),
            ["proposal"] = (workflow.Proposal, false),
            ["employeeSignDate"] = (workflow.CreatedAt.ToString("dd/MM/yyyy"), false),
            ["employeeFullNameBottom"] = (employee.GetDisplayName(), false),
            ["approverPosition"] = (finalApprover.CompanyInfo?.Position ?? "", true), // isMarker true
            ["approverName"] = (finalApprover.GetDisplayName().ToUpperInvariant(), false),
            ["approverSignDate"] = (today.ToString("dd/MM/yyyy"), false),
            ["approverFullName"] = (finalApprover.GetDisplayName().ToUpperInvariant(), false),
        };

        // Replace placeholders
        MemoryStream? stream = await FileHandling.ToMemoryStreamAsync(templateDoc);

        // Placeholders are replaced in the buffered copy of the template, so the downloaded
        // template stream itself is never changed.
        WordBookmarkReplacer.ReplacePlaceholders(stream, placeholders);

        // Insert approver signature rows
        var returnedStream = await WordApproverSignaturesTableInserter.InsertApproverSignaturesRowsByMarkerAsync(
            stream,
            "TEMPLATE_SIGN_ROW",
            signers,
            3);

        // Each helper hands back the stream to use next, and every later step must work on that
        // returned stream rather than the earlier one.
        stream = returnedStream;

        // Insert approver final signature
        returnedStream = await WordSignatureBookmarkHelper.InsertSignatureAtBookmarkWithSizeAsync(
            stream,
            "finalApproverSign",
            finalApproverSignature,
            widthCm: 3.0,
            heightCm: 1.0);

        stream = returnedStream;

        // Save
        var sizeInBytes = stream.Length;
        // The length is read before the upload, so the recorded size is the size of the finished
        // document.
        var saveUrl = await _storage.UploadAsync(stream, newPublicUrl);

        // An empty returned URL is treated as a failed upload, and in that case nothing is written
        // to the database.
        if (string.IsNullOrEmpty(saveUrl))
        {
            throw new InvalidOperationException("Tải file lên thất bại. Server bị quá tải.");
        }

        // Save to DB
        var newDoc = new Document
        {
            Name = newFileName,
            PublicUrl = saveUrl,
            Url = newUrl,
            TemplateKey = null,
            Description = $"Mẫu tờ trình phép của {employee.GetDisplayName()}",
            FileExtension = ".docx",
            SizeInBytes = sizeInBytes,
            Status = DocumentStatusEnum.Approved,
            Version = "1.0",
            Tag = templateDocMetadata.Tag,
            Category = DocumentCategoryEnum.Proposal,
            Location = Location,
        };

        // EntityType is the derived template key ("ContractApproval"), the same literal that the
        // read methods use to find a workflow's documents.
        var documentAssociation = new DocumentAssociation
        {
            Document = newDoc,
            EntityType = TemplateKey,
            EntityId = workflow.Id
        };
        // Marking the workflow as generated and adding the document and its association share one
        // SaveChangesAsync, so all three are stored together or not at all.
        workflow.IsDocumentGenerated = true;
        _context.Entry(workflow).State = EntityState.Modified;
        _context.Documents.Add(newDoc);
        _context.DocumentAssociations.Add(documentAssociation);
        await _context.SaveChangesAsync();
        return true;
    }
}
