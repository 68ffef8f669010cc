/*
 * Builds rows linking documents to an entity of a named type and stages them in the context
 * without saving. The caller's later SaveChangesAsync commits these rows together with its own
 * changes.
 */
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using portal.DTOs;
using portal.Db;
using portal.Models;

namespace portal.Services;

public class DocumentAssociationService :
    BaseModelWithOnlyIdService<DocumentAssociation, DocumentAssociationDTO, DocumentAssociationCreateDTO, DocumentAssociationUpdateDTO>, IDocumentAssociationService
{
    public DocumentAssociationService(ApplicationDbContext context, IMapper mapper, ILogger<DocumentAssociationService> logger) : base(context, mapper, logger)
    {
    }
    public async Task<List<DocumentAssociation>> CreateAssociationsAsync(
        int entityId,
        string entityType,
        IEnumerable<int> documentIds,
        string? documentCategory = null,
        string? entityCategory = null
        )
    {
        // One row per document id, all sharing the same entity id, type and categories; for ids 3,
        // 3 and 7 this gives three rows, two of them for document 3.
        List<DocumentAssociation> docs = documentIds.Select(id => new DocumentAssociation
        {
            DocumentId = id,
            EntityType = entityType,
            EntityId = entityId,
            DocumentCategory = documentCategory,
            EntityCategory = entityCategory
        }).ToList();

        // An empty id list adds nothing and returns an empty list.
        if (docs.Count > 0)
            await _context.DocumentAssociations.AddRangeAsync(docs);

        return docs;
    }
    
    public async Task<DocumentAssociation> CreateAssociationAsync(
        int entityId,
        string entityType,
        int documentId,
        string? documentCategory = null,
        string? entityCategory = null
        )
    {
        DocumentAssociation doc = new DocumentAssociation
        {
            DocumentId = documentId,
            EntityType = entityType,
            EntityId = entityId,
            DocumentCategory = documentCategory,
            EntityCategory = entityCategory
        };

        // This only adds the row to the change tracker; it and its key are not written until the
        // context is saved.
        await _context.DocumentAssociations.AddAsync(doc);
        return doc;
    }
}
